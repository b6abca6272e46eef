/*
 * Adds a warning to the admin system warnings list when the plugin's license check fails. On each
 * SystemWarningCreatedEvent it creates a TestDataPlugin, picks a localized message for the expired
 * state or otherwise for the unregistered state, and appends a warning prefixed with the plugin
 * log's system name.
 */
using System.Threading.Tasks;
using MelveVo.Plugin.Referral.ReviewRewards.Logger;
using Nop.Services.Events;
using Nop.Services.Localization;
using Nop.Web.Areas.Admin.Models.Common;

namespace MelveVo.Plugin.Referral.ReviewRewards;

public class SystemWarningCreatedEventConsumer : IConsumer<SystemWarningCreatedEvent>
{
    #region Fields

    private readonly ILocalizationService _localizationService;

    #endregion Fields

    #region Ctor

    public SystemWarningCreatedEventConsumer(
        ILocalizationService localizationService)
    {
        _localizationService = localizationService;
    }

    #endregion Ctor

    #region Methods

    /// <summary>
    /// Handle SystemWarningCreatedEvent
    /// </summary>
    /// <param name="eventMessage">Event</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    public async Task HandleEventAsync(SystemWarningCreatedEvent eventMessage)
    {
        // Stays empty when neither check fails, so no warning is added.
        string expiredMessage = "";
        TestDataPlugin testDataPlugin = new TestDataPlugin();
        // Expiry is checked first, so an install that is both expired and unregistered shows only
        // the expired message.
        if (testDataPlugin.IsExpired)
        {
            expiredMessage = await (_localizationService.GetResourceAsync("Plugins.Referral.ReviewRewards.timerexpiredmessage"));
        }
        else if(!testDataPlugin.IsRegisted)
        {
            expiredMessage = await (_localizationService.GetResourceAsync("Plugins.Referral.ReviewRewards.noregistedlicense"));
        }
        if(!string.IsNullOrEmpty(expiredMessage))
            eventMessage.SystemWarnings.Add(new SystemWarningModel()
            {
                Level = SystemWarningLevel.Warning,
                Text = PluginLog.SystemName + ": " + expiredMessage,
                DontEncode = true
            });
    }
    #endregion Methods
}
