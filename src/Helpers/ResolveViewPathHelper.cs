using System.Threading.Tasks;
using MelveVo.Plugin.Referral.ReviewRewards.Logger;
using Nop.Core.Infrastructure;
using Nop.Web.Framework.Themes;

namespace MelveVo.Plugin.Referral.ReviewRewards.Helpers;

public static class ResolveViewPathHelper
{
    /// <summary>
    /// The plug-in's view for the working theme where the plug-in has one, else its default view
    /// </summary>
    public static async Task<string> GetThemesPathAsync(string viewName)
    {
        var themeName = await EngineContext.Current.Resolve<IThemeContext>().GetWorkingThemeNameAsync();
        var themeViewPath = $"~/Plugins/{PluginLog.SystemName}/Themes/{themeName}/Views/{viewName}.cshtml";
        var fileProvider = EngineContext.Current.Resolve<INopFileProvider>();

        return fileProvider.FileExists(fileProvider.MapPath(themeViewPath)) ? themeViewPath : $"~/Plugins/{PluginLog.SystemName}/Views/{viewName}.cshtml";
    }
}
