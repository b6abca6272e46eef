// Stand-in for nopCommerce's Nop.Web.Framework and the admin area's models: only the members that the plug-in and the stand-in host call.
using System.ComponentModel;
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Configuration;
using Nop.Core.Infrastructure;
using Nop.Core.Infrastructure.Mapper;
using Nop.Services.Localization;
using Nop.Services.Plugins;
using Nop.Services.Security;
using Nop.Web.Framework.Models;

namespace Nop.Services.Cms
{
    public interface IWidgetPlugin : IPlugin
    {
        Task<IList<string>> GetWidgetZonesAsync();
        string GetWidgetViewComponentName(string widgetZone);
    }
}

namespace Nop.Web.Framework
{
    public static class AreaNames { public const string Admin = "Admin"; }
}

namespace Nop.Web.Framework.Extensions
{
    internal class Marker { }
}

namespace Nop.Web.Framework.Controllers
{
    public abstract class BaseController : Controller
    {
        public const string AccessDeniedPath = "~/Admin/Security/AccessDenied";

        /// <summary>
        /// In this stub a fixed local redirect with no return address; nopCommerce's
        /// AccessDeniedView redirects to the Security controller's AccessDenied action and passes
        /// the current page URL along.
        /// </summary>
        protected virtual IActionResult AccessDeniedView() => LocalRedirect(AccessDeniedPath);

        /// <summary>
        /// The text here is fixed English; nopCommerce sends the localized access-denied
        /// description instead.
        /// </summary>
        protected virtual Task<IActionResult> AccessDeniedDataTablesJson() =>
            Task.FromResult<IActionResult>(Json(new { error = "You do not have permission to perform the selected operation." }));

        /// <summary>
        /// This stub calls configure without checking it, so a null delegate throws; nopCommerce
        /// skips a null configure and still adds each locale.
        /// </summary>
        protected virtual async Task AddLocalesAsync<TLocalizedModelLocal>(ILanguageService languageService, IList<TLocalizedModelLocal> locales,
            Func<TLocalizedModelLocal, int, Task> configure) where TLocalizedModelLocal : ILocalizedLocaleModel, new()
        {
            foreach (var language in await languageService.GetAllLanguagesAsync(true))
            {
                var locale = new TLocalizedModelLocal { LanguageId = language.Id };
                await configure(locale, language.Id);
                locales.Add(locale);
            }
        }
    }

    public abstract class BasePluginController : BaseController { }
}

namespace Nop.Web.Framework.Mvc.Filters
{
    /// <summary>Lets only a customer with the admin panel permission in.</summary>
    public class AuthorizeAdminAttribute : Attribute, IAsyncAuthorizationFilter
    {
        public async Task OnAuthorizationAsync(AuthorizationFilterContext context)
        {
            if (!await context.HttpContext.RequestServices.GetRequiredService<IPermissionService>().AuthorizeAsync(StandardPermissionProvider.AccessAdminPanel))
                context.Result = new LocalRedirectResult(Controllers.BaseController.AccessDeniedPath);
        }
    }
}

namespace Nop.Web.Framework.Models
{
    public record BaseNopModel;

    public record BaseNopEntityModel : BaseNopModel { public int Id { get; set; } }

    /// <summary>A DataTables request: rows from Start, Length of them.</summary>
    public record BaseSearchModel : BaseNopModel
    {
        public int Start { get; set; }
        public int Length { get; set; }
        public int Draw { get; set; }
        public int Page => Start / PageSize + 1;
        public int PageSize => Length > 0 ? Length : 15;
        /// <summary>
        /// Takes no settings in this stub: Length becomes PageSize, so 0 turns into 15 and 40 stays
        /// 40. nopCommerce sets the page size from the admin area's grid page size settings.
        /// </summary>
        public void SetGridPageSize() => Length = PageSize;
    }

    public record BasePagedListModel<T> : BaseNopModel
    {
        public IEnumerable<T> Data { get; set; }
        public int Draw { get; set; }
        public int RecordsFiltered { get; set; }
        public int RecordsTotal { get; set; }
    }

    public interface ISettingsModel { int ActiveStoreScopeConfiguration { get; set; } }

    public interface ILocalizedModel<TLocalizedModel> { IList<TLocalizedModel> Locales { get; set; } }

    public interface ILocalizedLocaleModel { int LanguageId { get; set; } }
}

namespace Nop.Web.Framework.Mvc.ModelBinding
{
    /// <summary>A display name read from the locale resources in the working language.</summary>
    public class NopResourceDisplayNameAttribute(string resourceKey) : DisplayNameAttribute(resourceKey)
    {
        public string ResourceKey { get; } = resourceKey;

        public override string DisplayName => EngineContext.Current.Resolve<ILocalizationService>().GetResourceAsync(ResourceKey).Result;
    }
}

namespace Nop.Web.Framework.Mvc.Razor
{
    /// <summary>A view with T(), the locale resource in the working language.</summary>
    public abstract class NopRazorPage<TModel> : Microsoft.AspNetCore.Mvc.Razor.RazorPage<TModel>
    {
        public string T(string resourceKey) => EngineContext.Current.Resolve<ILocalizationService>().GetResourceAsync(resourceKey).Result;
    }
}

namespace Nop.Web.Framework.Components
{
    public abstract class NopViewComponent : ViewComponent { }
}

namespace Nop.Web.Framework.Infrastructure
{
    public static class PublicWidgetZones
    {
        public static string HeaderBefore => "header_before";
        public static string HeaderMenuBefore => "header_menu_before";
        public static string HomepageTop => "home_page_top";
        public static string HomepageBottom => "home_page_bottom";
        public static string ProductDetailsTop => "productdetails_top";
        public static string ProductDetailsBottom => "productdetails_bottom";
        public static string ProductReviewsAfter => "productreviews_page_after";
        public static string ProductReviewsBefore => "productreviews_page_before";
    }

    public static class AdminWidgetZones
    {
        public static string OrderDetailsBlock => "admin_order_details_block";
        public static string OrderListBlock => "admin_order_list_block";
        public static string OrderShipmentDetailsBlock => "admin_order_shipment_details_block";
        public static string ProductDetailsBlock => "admin_product_details_block";
        public static string CustomerDetailsBlock => "admin_customer_details_block";
        public static string ProductReviewDetailsButtons => "admin_product_review_details_buttons";
        public static string ProductReviewListButtons => "admin_product_review_list_buttons";
    }
}

namespace Nop.Web.Framework.Menu
{
    public class SiteMapNode
    {
        public string SystemName { get; set; }
        public string Title { get; set; }
        public string ControllerName { get; set; }
        public string ActionName { get; set; }
        public Microsoft.AspNetCore.Routing.RouteValueDictionary RouteValues { get; set; }
        public string Url { get; set; }
        public IList<SiteMapNode> ChildNodes { get; set; } = new List<SiteMapNode>();
        public string IconClass { get; set; }
        public bool Visible { get; set; }
    }

    public interface IAdminMenuPlugin : IPlugin { Task ManageSiteMapAsync(SiteMapNode rootNode); }
}

namespace Nop.Web.Framework.Events
{
    /// <summary>Published by an admin edit page so that plug-ins can add blocks under its tab strip.</summary>
    public class AdminTabStripCreated(IHtmlHelper helper, string tabStripName)
    {
        public IHtmlHelper Helper { get; } = helper;
        public string TabStripName { get; } = tabStripName;
        public IList<IHtmlContent> BlocksToRender { get; } = new List<IHtmlContent>();
    }
}

namespace Nop.Web.Framework.Themes
{
    public interface IThemeContext { Task<string> GetWorkingThemeNameAsync(); }

    public class ThemeContext : IThemeContext
    {
        /// <summary>
        /// Always DefaultClean in this stub; nopCommerce's ThemeContext chooses the theme from the
        /// store settings and, where allowed, the customer's own choice.
        /// </summary>
        public Task<string> GetWorkingThemeNameAsync() => Task.FromResult("DefaultClean");
    }
}

namespace Nop.Web.Areas.Admin.Controllers
{
    [Area(Framework.AreaNames.Admin)]
    [Framework.Mvc.Filters.AuthorizeAdmin]
    public abstract class BaseAdminController : Framework.Controllers.BaseController { }
}

namespace Nop.Web.Areas.Admin.Models.Catalog
{
    public record ProductModel : BaseNopEntityModel;

    public record ProductReviewModel : BaseNopEntityModel
    {
        public string StoreName { get; set; }
        public int ProductId { get; set; }
        public string ProductName { get; set; }
        public int CustomerId { get; set; }
        public string CustomerInfo { get; set; }
        public string Title { get; set; }
        public string ReviewText { get; set; }
        public int Rating { get; set; }
        public bool IsApproved { get; set; }
        public DateTime CreatedOn { get; set; }
    }

    public record ProductReviewListModel : BasePagedListModel<ProductReviewModel>;
}

namespace Nop.Web.Areas.Admin.Models.Customers
{
    public record CustomerModel : BaseNopEntityModel;
}

namespace Nop.Web.Areas.Admin.Models.Common
{
    public enum SystemWarningLevel { Pass, Warning }

    public class SystemWarningModel
    {
        public SystemWarningLevel Level { get; set; }
        public string Text { get; set; }
        public bool DontEncode { get; set; }
    }

    public class SystemWarningCreatedEvent(IList<SystemWarningModel> systemWarnings)
    {
        public IList<SystemWarningModel> SystemWarnings { get; } = systemWarnings;
    }
}

namespace Nop.Web.Areas.Admin.Infrastructure.Mapper.Extensions
{
    public static class MappingExtensions
    {
        public static TModel ToSettingsModel<TModel>(this ISettings settings) where TModel : BaseNopModel, ISettingsModel =>
            AutoMapperConfiguration.Mapper.Map<TModel>(settings);

        public static TSettings ToSettings<TSettings, TModel>(this TModel model, TSettings settings) where TSettings : class, ISettings where TModel : BaseNopModel, ISettingsModel =>
            AutoMapperConfiguration.Mapper.Map(model, settings);
    }
}
