/*
 * Connects a review-rewards feature to the store as a miscellaneous, widget and admin-menu plugin.
 * GetWidgetZonesAsync builds the list of zones the widget renders in from the current settings,
 * and caches it per store and language. GetWidgetViewComponentName then sends each admin zone from
 * that list to the admin view component and every other zone to the public one. ManageSiteMapAsync
 * adds a menu group under a shared referral node, while InstallAsync and UninstallAsync set up and
 * remove the settings, the widget activation and two message templates, and UpdateAsync only
 * refreshes locale resources.
 */
using Microsoft.AspNetCore.Routing;
using Nop.Core;
using Nop.Core.Domain.Cms;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Shipping;
using Nop.Core.Infrastructure;
using Nop.Services.Cms;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Services.Payments;
using Nop.Services.Plugins;
using Nop.Services.Security;
using Nop.Services.Shipping;
using Nop.Web.Framework.Infrastructure;
using Nop.Web.Framework.Menu;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelveVo.Plugin.Referral.ReviewRewards.Logger;
using MelveVo.Plugin.Referral.ReviewRewards.Services;
using MelveVo.Plugin.Referral.ReviewRewards.Infrastructure.Cache;
using Nop.Core.Caching;
using Nop.Services.Stores;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Stores;

namespace MelveVo.Plugin.Referral.ReviewRewards
{
    /// <summary>
    /// Plugin entry point that the platform creates with its injected services; it holds no state
    /// of its own beyond those services and the settings object.
    /// </summary>
    public class ReviewRewardsPlugin : BasePlugin, IMiscPlugin, IWidgetPlugin, IAdminMenuPlugin
    {
        private readonly ISettingService _settingService;
        private readonly ILocalizationService _localizationService;
        private readonly IStoreContext _storeContext;
		private readonly IWorkContext  _workContext;
        private readonly IStaticCacheManager _cacheManager;
        private readonly IWebHelper _webHelper;
        /// <summary>
        /// Settings instance read inside the cached zone factory; its values are only seen again
        /// after that cache entry is rebuilt.
        /// </summary>
        private readonly ReviewRewardsSettings _reviewRewardsSettings; 

        /// <summary>
        /// Stores each injected dependency unchanged; none of them are checked for null here.
        /// </summary>
        public ReviewRewardsPlugin(ISettingService settingService,
            ILocalizationService localizationService,
			IStoreContext storeContext,
			IWorkContext workContext,
            IStaticCacheManager cacheManager,
            IWebHelper webHelper,
            ReviewRewardsSettings reviewRewardsSettings
            )
        {
            _settingService = settingService;
            _localizationService = localizationService;
			_storeContext = storeContext;
			_workContext = workContext;
            _cacheManager = cacheManager;
            _webHelper = webHelper;
            _reviewRewardsSettings = reviewRewardsSettings;
        }

        public override string GetConfigurationPageUrl()
        {
            return $"{_webHelper.GetStoreLocation()}Admin/ReviewRewardsSettings/Configure";
        }

        public async Task<IList<string>> GetWidgetZonesAsync()
        {
            var store = await _storeContext.GetCurrentStoreAsync();
            var language = await _workContext.GetWorkingLanguageAsync();

            // The key includes both store and language because the localized messages that gate
            // the public zones differ by language and store, so one cached list per pair is kept.
            var cacheKey = _cacheManager.PrepareKeyForDefaultCache(ModelCacheEventConsumer.ReviewRewards_WidgetZone_CacheKey, store.Id,language.Id);
            // The factory runs only on a cache miss, so setting changes reach the returned list
            // only after this entry is removed or expires.
            return await _cacheManager.GetAsync(cacheKey, async () =>
           {
               var list = new List<string>();
               // When the plugin is disabled an empty list is returned and cached, so the widget
               // renders nowhere, admin zones included.
               if (!_reviewRewardsSettings.Enabled)
                   return list;

               // Both messages are resolved for the current language and store before any zone is
               // added; a missing or whitespace-only value switches off the public zones tied to
               // it.
               var solicitationMessagePopUp = await _localizationService.GetLocalizedSettingAsync(_reviewRewardsSettings, x => x.SolicitationMessagePopUp, language.Id, store.Id);
               var solicitationMessage = await _localizationService.GetLocalizedSettingAsync(_reviewRewardsSettings, x => x.SolicitationMessage, language.Id, store.Id);

               // The seven admin zones are added whenever the plugin is enabled, whatever the
               // message settings hold; this set must match the one tested in
               // GetWidgetViewComponentName.
               list.Add(AdminWidgetZones.OrderDetailsBlock);
               list.Add(AdminWidgetZones.OrderListBlock);
               list.Add(AdminWidgetZones.OrderShipmentDetailsBlock);
               list.Add(AdminWidgetZones.ProductDetailsBlock);
               list.Add(AdminWidgetZones.CustomerDetailsBlock);
               list.Add(AdminWidgetZones.ProductReviewDetailsButtons);
               list.Add(AdminWidgetZones.ProductReviewListButtons);
               // The pop-up zone needs both the pop-up flag and a non-blank localized pop-up text.
               if (_reviewRewardsSettings.EnablePopUpPageMessage && !string.IsNullOrWhiteSpace(solicitationMessagePopUp))
               {
                   // The pop-up is placed either only at the top of the home page or before the
                   // header of every page, never both.
                   if (_reviewRewardsSettings.EnablePopUpPageMessageOnlyOnMainPage)
                       list.Add(PublicWidgetZones.HomepageTop);
                   else
                       list.Add(PublicWidgetZones.HeaderBefore);

               }
               // Configured zones are added only when the localized solicitation message is not
               // blank.
               if (!string.IsNullOrWhiteSpace(solicitationMessage))
               {
                   // Entries are split on commas and empty entries are dropped, but they are not
                   // trimmed, so "a, b" yields "a" and " b". Duplicates of zones already in the
                   // list are not removed.
                   var widgetZones = _reviewRewardsSettings.WidgetZones.Split(new char[]{ ','}, StringSplitOptions.RemoveEmptyEntries);
                   foreach (var widgetZone in widgetZones)
                   {
                       list.Add(widgetZone);
                   }


               } return list;
           });
        }

        /// <summary>
        /// Only the seven admin zones added in GetWidgetZonesAsync map to the admin component; the
        /// pop-up zone, each configured zone and any blank or unknown value fall through to the
        /// public component.
        /// </summary>
        public string GetWidgetViewComponentName(string widgetZone)
        {
            if (!string.IsNullOrWhiteSpace(widgetZone) && (widgetZone == AdminWidgetZones.OrderDetailsBlock || widgetZone == AdminWidgetZones.OrderListBlock || widgetZone == AdminWidgetZones.OrderShipmentDetailsBlock || widgetZone == AdminWidgetZones.ProductDetailsBlock ||widgetZone == AdminWidgetZones.CustomerDetailsBlock
                || widgetZone == AdminWidgetZones.ProductReviewDetailsButtons || widgetZone == AdminWidgetZones.ProductReviewListButtons))
                return ReviewRewardsDefaults.ADMIN_VIEW_COMPONENTS_NAME;
            else
                return ReviewRewardsDefaults.PUBLIC_VIEW_COMPONENTS_NAME;
        }

        /// <summary>
        /// Keeps the plugin listed among widgets in the admin area.
        /// </summary>
        public bool HideInWidgetList => false;
        
        /// <summary>
        /// Adds menu nodes only for users allowed to manage settings; other users see the site map
        /// unchanged.
        /// </summary>
        public async Task ManageSiteMapAsync(SiteMapNode rootNode)
        {

            if (await EngineContext.Current.Resolve<IPermissionService>().AuthorizeAsync(StandardPermissionProvider.ManageSettings))
            {
                // The parent node is looked up by system name so that several referral plugins can
                // share one group; it is created and added only when no such node exists yet.
                var referralNode = rootNode.ChildNodes.FirstOrDefault(x => x.SystemName == "ReferralPlugins");
                if (referralNode == null)
                {
                    referralNode = new SiteMapNode()
                    {
                        Title = "ReferralPlugins",
                        ControllerName = "",
                        ActionName = "",
                        Visible = true,
                        RouteValues = new RouteValueDictionary() { { "area", null } },
                        SystemName = "ReferralPlugins",
                        IconClass = "fa-link"
                    };
                    rootNode.ChildNodes.Add(referralNode);
                }
                // The group node has no URL of its own and holds the history and configuration
                // links as children; its title comes from a locale resource.
                var reviewRewardsNode = new SiteMapNode()
                {
                    Title = await _localizationService.GetResourceAsync("Review.Rewards.Menu.ReviewRewardsMenu"),
                    ControllerName = "",
                    ActionName = "",
                    Visible = true,
                    RouteValues = new RouteValueDictionary() { { "area", null } },
                    SystemName = "ReviewRewardsMenu",
                    IconClass = "far fa-comment"
                };
                // The history link points at the platform's product review list page.
                reviewRewardsNode.ChildNodes.Add(new SiteMapNode()
                {
                    Title = await _localizationService.GetResourceAsync("Review.Rewards.Menu.ReviewHistory"),
                    ControllerName = "",
                    ActionName = "",
                    Url = "~/Admin/ProductReview/List",
                    Visible = true,
                    RouteValues = new RouteValueDictionary() { { "area", null } },
                    SystemName = "ReviewHistory",
                    IconClass = "far fa-dot-circle"
                });
                // This URL matches the one returned by GetConfigurationPageUrl.
                reviewRewardsNode.ChildNodes.Add(new SiteMapNode()
                {
                    Title = await _localizationService.GetResourceAsync("Review.Rewards.Menu.Configuration"),
                    ControllerName = "",
                    ActionName = "",
                    Url = "~/Admin/ReviewRewardsSettings/Configure",
                    Visible = true,
                    RouteValues = new RouteValueDictionary() { { "area", null } },
                    SystemName = "ReviewConfiguration",
                    IconClass = "far fa-dot-circle"
                });
                referralNode.ChildNodes.Add(reviewRewardsNode);
                // The children are re-sorted by title and the collection replaced, so where this
                // group appears depends on its localized title.
                referralNode.ChildNodes = referralNode.ChildNodes.OrderBy(p => p.Title).ToList();
            }
        }

        public override async Task InstallAsync()
        {
            await InstallLocaleResources.InstallAsync();
            // Saves the default settings, including the initial widget zone list and a pop-up text
            // with a {0} format placeholder; install saves these defaults again each time it runs.
            await _settingService.SaveSettingAsync(new ReviewRewardsSettings()
            {
                Enabled = true,
                SerialNumber = "",
                showDebugInfo = false,
                Version = 100,
                SolicitationMessage = @"Thank you for your purchase. We hope we served you well. If you have a minute we'd really appreciate it if you could leave us a quick review by pressing the bottom below button.",
                SolicitationMessagePopUp = "Thank you for your purchase. Please leave us a quick review to earn extra {0}",
                EnablePopUpPageMessage = true,
                WidgetZones="admin_order_details_block,admin_order_list_block,admin_order_shipment_details_block,admin_customer_details_block",
                TimeExpiredForCookiePopUpPage = 1825
                
            });
            var widgetSettings = EngineContext.Current.Resolve<WidgetSettings>();
            // The system name is added only when absent, so a repeated install does not create a
            // duplicate activation entry.
            if (!widgetSettings.ActiveWidgetSystemNames.Contains(PluginDescriptor.SystemName))
            {
                widgetSettings.ActiveWidgetSystemNames.Add(PluginDescriptor.SystemName);
                await _settingService.SaveSettingAsync(widgetSettings);
            }
            // New templates are sent from the store's default email account.
            var emailAccountSettings = EngineContext.Current.Resolve<EmailAccountSettings>();

            var messageTemplateService = EngineContext.Current.Resolve<IMessageTemplateService>();
            // Templates are looked up by name with store id 0 and inserted only when none is
            // found, so an existing template with the same name is kept as it is.
            var addPointsTemplateEmail = (await messageTemplateService.GetMessageTemplatesByNameAsync(MessageTemplateAddPoints.SystemName, 0)).FirstOrDefault();
            if (addPointsTemplateEmail == null)
            {
                addPointsTemplateEmail = new MessageTemplate()
                {
                    Name = MessageTemplateAddPoints.SystemName,
                    IsActive = true,
                    LimitedToStores = false,
                    Subject = MessageTemplateAddPoints.Subject,
                    Body = MessageTemplateAddPoints.Body,
                    EmailAccountId = emailAccountSettings.DefaultEmailAccountId
                };
                await messageTemplateService.InsertMessageTemplateAsync(addPointsTemplateEmail);
            }
            var removePointsTemplateEmail = (await messageTemplateService.GetMessageTemplatesByNameAsync(MessageTemplateRemovePoints.SystemName, 0)).FirstOrDefault();
            if (removePointsTemplateEmail == null)
            {
                removePointsTemplateEmail = new MessageTemplate()
                {
                    Name = MessageTemplateRemovePoints.SystemName,
                    IsActive = true,
                    LimitedToStores = false,
                    Subject = MessageTemplateRemovePoints.Subject,
                    Body = MessageTemplateRemovePoints.Body,
                    EmailAccountId = emailAccountSettings.DefaultEmailAccountId
                };
                await messageTemplateService.InsertMessageTemplateAsync(removePointsTemplateEmail);
            }

            // The base install runs after all plugin data has been created.
            await base.InstallAsync();
        }

        public override async Task UninstallAsync()
        {
            // Locale resources are removed first, then settings, widget activation and templates.
            await InstallLocaleResources.UnInstallAsync("");
            await _settingService.DeleteSettingAsync<ReviewRewardsSettings>();
            var widgetSettings = EngineContext.Current.Resolve<WidgetSettings>();
            // Removes the plugin from the active widgets only if it is listed, and saves only in
            // that case.
            if (widgetSettings.ActiveWidgetSystemNames.Contains(PluginDescriptor.SystemName))
            {
                widgetSettings.ActiveWidgetSystemNames.Remove(PluginDescriptor.SystemName);
                await _settingService.SaveSettingAsync(widgetSettings);
            }
            var messageTemplateService = EngineContext.Current.Resolve<IMessageTemplateService>();
            // Only the first template found with each name is deleted; if several share a name,
            // the rest remain.
            var addPointsTemplateEmail = (await messageTemplateService.GetMessageTemplatesByNameAsync(MessageTemplateAddPoints.SystemName, 0)).FirstOrDefault();
            if (addPointsTemplateEmail != null)
                await messageTemplateService.DeleteMessageTemplateAsync(addPointsTemplateEmail);

            var removePointsTemplateEmail = (await messageTemplateService.GetMessageTemplatesByNameAsync(MessageTemplateRemovePoints.SystemName, 0)).FirstOrDefault();
            if (removePointsTemplateEmail != null)
                await messageTemplateService.DeleteMessageTemplateAsync(removePointsTemplateEmail);

            // The base uninstall runs last, after the plugin's own data has been removed.
            await base.UninstallAsync();
        }

        /// <summary>
        /// Both version arguments are ignored; only locale resources are refreshed, and settings
        /// and templates are left untouched.
        /// </summary>
        public override async Task UpdateAsync(string currentVersion, string targetVersion)
        {
            await InstallLocaleResources.UpdateAsync();
        }

    }
}
