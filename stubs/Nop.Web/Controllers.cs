// Stand-in for nopCommerce's shop (Nop.Web): the public and admin pages that the plug-in's jobs are reached from.
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Cms;
using Nop.Data;
using Nop.Services.Catalog;
using Nop.Services.Cms;
using Nop.Services.Events;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Services.Plugins;
using Nop.Web.Areas.Admin.Models.Catalog;
using Nop.Web.Areas.Admin.Models.Common;
using Nop.Web.Areas.Admin.Models.Customers;
using Nop.Core.Events;
using Nop.Web.Framework.Menu;

namespace Nop.Web;

public class ShopController(IProductService productService, IRewardPointService rewardPointService, IWorkContext workContext, IStoreContext storeContext) : Controller
{
    [HttpGet("/")]
    public IActionResult Index() => View();

    [HttpGet("/product/{id:int}")]
    public async Task<IActionResult> Product(int id) => await productService.GetProductByIdAsync(id) is { } product ? View(product) : NotFound();

    [HttpGet("/changelanguage/{id:int}")]
    public IActionResult ChangeLanguage(int id)
    {
        // The language is stored only in a cookie here; nopCommerce saves it on the current
        // customer and returns to the page that the request names.
        Response.Cookies.Append(WebContext.LanguageCookie, id.ToString());
        return LocalRedirect("~/");
    }

    [HttpGet("/rewardpoints/history")]
    public async Task<IActionResult> RewardPoints()
    {
        var (customer, store) = (await workContext.GetCurrentCustomerAsync(), await storeContext.GetCurrentStoreAsync());
        return View((await rewardPointService.GetRewardPointsHistoryAsync(customer.Id)).Where(h => h.StoreId == store.Id).ToList());
    }
}

[Route("Admin")]
public class AdminController(PluginService pluginService, IEventPublisher eventPublisher, IProductService productService,
    IRewardPointService rewardPointService, MessageService messageService) : Controller
{
    [HttpGet("")]
    public async Task<IActionResult> Index()
    {
        var root = new SiteMapNode { SystemName = "Home", Title = "Administration" };
        foreach (var plugin in pluginService.GetInstalledPlugins<IAdminMenuPlugin>())
            await plugin.ManageSiteMapAsync(root);
        ViewBag.Menu = root;
        return View(pluginService.Descriptors.Select(d => (d, d.Installed ? pluginService.GetPlugin(d).GetConfigurationPageUrl() : null)).ToList());
    }

    [HttpPost("Plugin/{operation}/{systemName}")]
    public async Task<IActionResult> Plugin(string operation, string systemName)
    {
        var descriptor = pluginService.Descriptors.First(d => d.SystemName == systemName);
        await (operation == "Install" ? pluginService.InstallAsync(descriptor) : pluginService.UninstallAsync(descriptor));
        return LocalRedirect("~/Admin");
    }

    [HttpGet("Common/Warnings")]
    public async Task<IActionResult> Warnings()
    {
        var warnings = new List<SystemWarningModel>();
        await eventPublisher.PublishAsync(new SystemWarningCreatedEvent(warnings));
        return View(warnings);
    }

    [HttpGet("ProductReview/List")]
    public async Task<IActionResult> ReviewList() => View(await productService.GetAllProductReviewsAsync());

    [HttpGet("ProductReview/Edit/{id:int}")]
    public async Task<IActionResult> ReviewEdit(int id)
    {
        // A review id that does not exist throws on the next line here; nopCommerce redirects to
        // the list instead.
        var review = await productService.GetProductReviewByIdAsync(id);
        return View(new ProductReviewModel
        {
            Id = review.Id, ProductId = review.ProductId, CustomerId = review.CustomerId, Title = review.Title,
            ReviewText = review.ReviewText, Rating = review.Rating, IsApproved = review.IsApproved, CreatedOn = review.CreatedOnUtc
        });
    }

    [HttpGet("Product/Edit/{id:int}")]
    public IActionResult ProductEdit(int id)
    {
        ViewBag.TabStrip = "product-edit";
        return View("Edit", new ProductModel { Id = id });
    }

    [HttpGet("Customer/Edit/{id:int}")]
    public async Task<IActionResult> CustomerEdit(int id)
    {
        ViewBag.TabStrip = "customer-edit";
        ViewBag.History = await rewardPointService.GetRewardPointsHistoryAsync(id);
        return View("Edit", new CustomerModel { Id = id });
    }

    [HttpGet("QueuedEmail/List")]
    public async Task<IActionResult> QueuedEmails() => View(await messageService.GetAllQueuedEmailsAsync());

    [HttpGet("MessageTemplate/Edit/{id:int}")]
    public async Task<IActionResult> MessageTemplate(int id) => View(await messageService.GetMessageTemplateByIdAsync(id));

    [HttpGet("Setting/ChangeStoreScopeConfiguration/{storeId:int}")]
    public IActionResult ChangeStoreScope(int storeId)
    {
        Response.Cookies.Append(WebContext.StoreScopeCookie, storeId.ToString());
        return LocalRedirect("~/Admin");
    }

    [HttpGet("Security/AccessDenied")]
    public IActionResult AccessDenied() => View();
}

/// <summary>Renders a widget zone the shop's way: active widget plug-ins that list the zone, through their view components.</summary>
public class WidgetViewComponent(PluginService pluginService, WidgetSettings widgetSettings) : ViewComponent
{
    public async Task<IViewComponentResult> InvokeAsync(string widgetZone, object additionalData = null)
    {
        var components = new List<string>();
        // System names and zones are compared case-sensitively here, with no store or customer
        // limits; nopCommerce ignores case in both and loads only the widgets allowed for the
        // store and customer.
        foreach (var plugin in pluginService.GetInstalledPlugins<IWidgetPlugin>().Where(p => widgetSettings.ActiveWidgetSystemNames.Contains(p.PluginDescriptor.SystemName)))
        {
            if ((await plugin.GetWidgetZonesAsync()).Contains(widgetZone))
                components.Add(plugin.GetWidgetViewComponentName(widgetZone));
        }
        return View("~/Views/Shared/Widget.cshtml", (widgetZone, additionalData, components));
    }
}
