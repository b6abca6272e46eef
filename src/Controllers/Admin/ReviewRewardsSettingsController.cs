/*
 * Serves the plugin's admin settings page for review rewards. The GET Configure loads
 * ReviewRewardsSettings for the active store scope and maps it to a model. It adds per-language
 * messages, per-store override flags, the widget zones read from an XML resource file and the two
 * message template ids, then renders the Settings view. The POST Configure maps the posted model
 * back, normalizes points, cookie time and widget zones, and saves global and store-overridable
 * values. It then clears the settings and widget-zone caches, refreshes registration and
 * re-renders through the GET action. Each action first checks the ManageProductReviews permission;
 * two more actions clear or download the log file through FNSLogger.
 */
using MelveVo.Plugin.Referral.ReviewRewards.Services;
using MelveVo.Plugin.Referral.ReviewRewards.Models.Admin;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Domain.Messages;
using Nop.Core.Infrastructure;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Security;
using Nop.Web.Areas.Admin.Infrastructure.Mapper.Extensions;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Extensions;
using Nop.Web.Framework.Mvc.Filters;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using System.Collections.Generic;
using MelveVo.Plugin.Referral.ReviewRewards.Logger;
using Nop.Core.Domain.Customers;
using Nop.Services.Logging;
using System.IO;

namespace MelveVo.Plugin.Referral.ReviewRewards.Controllers.Admin;

/// <summary>
/// Only admins reach this controller, and every action also checks the ManageProductReviews
/// permission itself, so a signed-in admin without that permission gets the access-denied view.
/// </summary>
[AuthorizeAdmin]
[Area(AreaNames.Admin)]
public class ReviewRewardsSettingsController : BasePluginController
{
    #region Fields

    private readonly ISettingService settingService;
    private readonly ILanguageService languageService;
    private readonly ILocalizationService localizationService;
    private readonly INotificationService notificationService;
    private readonly IMessageTemplateService messageTemplateService;
    private readonly IPermissionService permissionService;
    private readonly IStoreContext storeContext;
    private readonly IStaticCacheManager cacheManager;
    /// <summary>
    /// Created by this controller rather than injected, so each request gets its own instance; its
    /// registration flags feed the model and the warnings shown by CheckRegistrationAsync.
    /// </summary>
    private readonly TestDataPlugin _testData;
    private bool debuggable;
    /// <summary>
    /// Used only by the log actions ClearLogFile and GetLogFile at the end of the controller.
    /// </summary>
    private readonly FNSLogger log;

    #endregion

    #region Constructor

    public ReviewRewardsSettingsController(ISettingService settingService,
        ILanguageService languageService,
        ILocalizationService localizationService,
        INotificationService notificationService,
        IMessageTemplateService messageTemplateService,
        IPermissionService permissionService,
        IStoreContext storeContext,
        IStaticCacheManager cacheManager)
    {
        this.settingService = settingService;
        this.languageService = languageService;
        this.localizationService = localizationService;
        this.notificationService = notificationService;
        this.messageTemplateService = messageTemplateService;
        this.permissionService = permissionService;
        this.storeContext = storeContext;
        this._testData = new TestDataPlugin();
        this.cacheManager = cacheManager;
        // The logger is built here from the current value of debuggable, which nothing in this
        // class changes.
        this.log = new FNSLogger(debuggable);
    }

    #endregion

    #region Private methods

    /// <summary>
    /// Persisting by default keeps the message alive across a redirect, so it still shows after
    /// RedirectToAction or on the next rendered page.
    /// </summary>
    private void ErrorNotification(string message, bool persistForTheNextRequest = true)
    {
        notificationService.ErrorNotification(message, persistForTheNextRequest);
    }

    private void SuccessNotification(string message, bool persistForTheNextRequest = true)
    {
        notificationService.SuccessNotification(message, persistForTheNextRequest);
    }

    private string GetLogFilePath(string logFileName)
    {
        // Builds a relative path by prefixing the name, for example "rewards.txt" gives
        // "Logs/rewards.txt".
        return "Logs/" + logFileName + "";
    }

    /// <summary>
    /// Returns every text node of the resource file as one entry, in document order, so a zone
    /// element with text "home_page_top" becomes the entry "home_page_top". Element names and
    /// attributes are ignored.
    /// </summary>
    private async Task<IList<string>> GetListAllExistingWidgetZones()
    {
        var result = new List<string>();

        // The file provider maps the app-relative path to a physical path under the web root's
        // App_Data folder.
        string path = EngineContext.Current.Resolve<INopFileProvider>().MapPath("~/App_Data/Localization/StandardResourcesAndWidgetZone.lms");
        
        #region Formed a list of existing widget zones

        try
        {
            // For Reading Selected File
            using (XmlTextReader reader = new XmlTextReader(path))
            {
                // With no resolver, the reader does not fetch external DTDs or entities that the
                // file refers to.
                reader.XmlResolver = null;

                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Text:
                            // Text that is only whitespace between elements is reported as a
                            // Whitespace node rather than as Text, so indentation does not become
                            // a zone.
                            result.Add(reader.Value);
                            break;
                        case XmlNodeType.Element:
                            break;
                        case XmlNodeType.EndElement:
                            break;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // A missing or malformed file is logged rather than thrown, and the entries read
            // before the failure are still returned; if the file cannot be opened, the page shows
            // an empty zone list.
            await EngineContext.Current.Resolve<ILogger>().ErrorAsync(ex.Message, ex);
            return result;
        }

        #endregion

        return result;
    }

    private async Task CheckRegistrationAsync()
    {
        // An expired state takes precedence: when it holds, only the AccessDenied.Warning message
        // is shown, even if the plugin is also unregistered.
        if(_testData.IsExpired == true)
        {
            string message = await localizationService.GetResourceAsync("MelveVo.Plugin.Referral.ReviewRewards.Configure.AccessDenied.Warning");
            ErrorNotification(message);
        }
        else if(_testData.IsRegisted == false)
        {
            string message = await localizationService.GetResourceAsync("MelveVo.Plugin.Referral.ReviewRewards.Configure.AccessDenied.Information");
            ErrorNotification(message);
        }
    }

    #endregion

    #region Methods

    public async Task<IActionResult> Configure()
    {
        if (!await permissionService.AuthorizeAsync(StandardPermissionProvider.ManageProductReviews))
            return AccessDeniedView();

        // This runs on every GET of the settings page and also on each POST, because the POST ends
        // by calling this action.
        await InstallLocaleResources.UpdateAsync();

        // Load settings for a chosen store scope
        var storeScope = await storeContext.GetActiveStoreScopeConfigurationAsync();
        // A storeScope of 0 loads the shared values; a store id loads the values with that store's
        // overrides applied.
        var pluginSettings = await settingService.LoadSettingAsync<ReviewRewardsSettings>(storeScope);

        // Preparation of the model. Mapping of the settings model of this plugin
        var model = pluginSettings.ToSettingsModel<ReviewRewardsSettingsModel>();
        model.ActiveStoreScopeConfiguration = storeScope;

        // The view gets the registration state and store URL straight from the TestDataPlugin
        // instance created in the constructor.
        model.IsRegisted = _testData.IsRegisted;
        model.StoreUrl = _testData.StoreUrl;

        // Mapping is done by the Nopcommerce framework.
        // AddLocales - Localization
        // SolicitationMessagePopUp, SolicitationMessage, - strings
        await AddLocalesAsync(languageService, model.Locales, async (locale, languageId) =>
        {
            // Store id 0 reads the localized value stored for all stores; the two false flags turn
            // off the fallback to the setting's default value and the two-published-languages
            // check, so untranslated languages start empty.
            locale.SolicitationMessage = await localizationService.GetLocalizedSettingAsync(pluginSettings, x => x.SolicitationMessage, languageId, 0, false, false);
            locale.SolicitationMessagePopUp = await localizationService.GetLocalizedSettingAsync(pluginSettings, x => x.SolicitationMessagePopUp, languageId, 0, false, false);
        });

        /// Load setting for a chosen store scope - Check settings for a chosen store scope.
        if (storeScope > 0)
        {
            // Set per store settings (overridable)
            // This setting should be activated
            model.Enabled_OverrideForStore = await settingService.SettingExistsAsync(pluginSettings, x => x.Enabled, storeScope);

            // Count of point
            model.Points_OverrideForStore = await settingService.SettingExistsAsync(pluginSettings, x => x.Points, storeScope);
            
            // Validity period of points to be credited
            model.PointsValidity_OverrideForStore = await settingService.SettingExistsAsync(pluginSettings, x => x.PointsValidity, storeScope);

            // Message options
            model.EnablePopUpPageMessage_OverrideForStore = await settingService.SettingExistsAsync(pluginSettings, x => x.EnablePopUpPageMessage, storeScope);
            // Each flag is true only when a value for this exact key exists for the chosen store,
            // which is what the view shows as an overridden field.
            model.EnablePopUpPageMessageOnlyOnMainPage_OverrideForStore = await settingService.SettingExistsAsync(pluginSettings, x => x.EnablePopUpPageMessageOnlyOnMainPage, storeScope);
            model.SolicitationMessagePopUp_OverrideForStore = await settingService.SettingExistsAsync(pluginSettings, x => x.SolicitationMessagePopUp, storeScope);
            model.SolicitationMessage_OverrideForStore = await settingService.SettingExistsAsync(pluginSettings, x => x.SolicitationMessage, storeScope);

            // Display filter for a message on specific pages
            model.CheckedWidgetZones_OverrideForStore = await settingService.SettingExistsAsync(pluginSettings, x => x.WidgetZones, storeScope);

            // Time that blocks the plugin window from re-appearing in the future
            model.TimeExpiredForCookiePopUpPage_OverrideForStore = await settingService.SettingExistsAsync(pluginSettings, x => x.TimeExpiredForCookiePopUpPage, storeScope);
        }

        // Widget areas
        foreach (var item in await GetListAllExistingWidgetZones())
        {
            // The zone list is rebuilt from the file on every request, so edits to the file appear
            // without a restart.
            model.AvailableWidgetZones.Add(item);
        }

        // Get the message templates for added and removed points
        var addPointsTemplate = (await messageTemplateService.GetMessageTemplatesByNameAsync(MessageTemplateAddPoints.SystemName, 0)).FirstOrDefault();
        // If no template with that system name exists, the id keeps the model's default value.
        if(addPointsTemplate != null)
        {
            model.AddPointsMessageTemplateId = addPointsTemplate.Id;
        }
        
        var removePointsTemplate = (await messageTemplateService.GetMessageTemplatesByNameAsync(MessageTemplateRemovePoints.SystemName, 0)).FirstOrDefault();
        if (removePointsTemplate != null)
        {
            model.RemovePointsMessageTemplateId = removePointsTemplate.Id;
        }

        // Queued after the model is built, so the warning appears on this same rendered page.
        await CheckRegistrationAsync();

        // The absolute view path is needed because plugin views are not found by the default view
        // location rules.
        return View("~/Plugins/MelveVo.ReferralReviewRewards/Views/Admin/ReviewRewards/Settings.cshtml", model);
    }

    [HttpPost]
    public async Task<IActionResult> Configure(ReviewRewardsSettingsModel model)
    {
        if (!await permissionService.AuthorizeAsync(StandardPermissionProvider.ManageProductReviews))
            return AccessDeniedView();

        // Rebuilding through the GET action reloads the saved settings, but the validation errors
        // and posted values remain in ModelState for the view to show.
        if (!ModelState.IsValid)
            return await Configure();

        /// Load setting for a chosen store scope
        var storeScope = await storeContext.GetActiveStoreScopeConfigurationAsync();
        var pluginSettings = await settingService.LoadSettingAsync<ReviewRewardsSettings>(storeScope);

        // ToSettings copies the posted fields over the loaded settings object, so fields missing
        // from the model keep the values that were loaded.
        pluginSettings = model.ToSettings(pluginSettings);

        // A negative point count such as -5 is stored as 0.
        if (pluginSettings.Points < 0)
            pluginSettings.Points = 0;

        // A non-positive value, for example 0 or -3, is replaced with 1825 before saving.
        if (pluginSettings.TimeExpiredForCookiePopUpPage <= 0)
            pluginSettings.TimeExpiredForCookiePopUpPage = 1825;

        var checkedWidgetZones = "";

        // model.checkedWidgetZones - Checked widget zones
        if (model.CheckedWidgetZones != null)
        {
            // For example, the zones "home_page_top" and "footer" become "home_page_top,footer",
            // and the next step adds a trailing comma: "home_page_top,footer,".
            checkedWidgetZones = string.Join(",", model.CheckedWidgetZones);
        }

        // pluginSettings.WidgetZones - widget zones
        pluginSettings.WidgetZones = checkedWidgetZones + (!string.IsNullOrWhiteSpace(checkedWidgetZones) ? "," : "");

        // Change field for setting - to avoid any errors.
        pluginSettings.SerialNumber = string.IsNullOrEmpty(model.SerialNumber) ? "" : model.SerialNumber.Trim();

        // Save settings
        await settingService.SaveSettingAsync(pluginSettings, x => x.showDebugInfo, 0, false);
        // Both of these keys are saved with store id 0, so they are global and ignore the chosen
        // store scope.
        await settingService.SaveSettingAsync(pluginSettings, x => x.SerialNumber, 0, false);

        /* We do not clearing cache after saving setting, so we save setting for override */

        // Enabled or Disabled
        await settingService.SaveSettingOverridablePerStoreAsync(pluginSettings, x => x.Enabled, model.Enabled_OverrideForStore, storeScope, false);
        
        // Count of points
        await settingService.SaveSettingOverridablePerStoreAsync(pluginSettings, x => x.Points, model.Points_OverrideForStore, storeScope, false);

        // Validity period of points to be credited
        await settingService.SaveSettingOverridablePerStoreAsync(pluginSettings, x => x.PointsValidity, model.PointsValidity_OverrideForStore, storeScope, false);

        // Message options
        await settingService.SaveSettingOverridablePerStoreAsync(pluginSettings, x => x.EnablePopUpPageMessage, model.EnablePopUpPageMessage_OverrideForStore, storeScope, false);
        await settingService.SaveSettingOverridablePerStoreAsync(pluginSettings, x => x.EnablePopUpPageMessageOnlyOnMainPage, model.EnablePopUpPageMessageOnlyOnMainPage_OverrideForStore, storeScope, false);
        await settingService.SaveSettingOverridablePerStoreAsync(pluginSettings, x => x.SolicitationMessage, model.SolicitationMessage_OverrideForStore, storeScope, false);
        await settingService.SaveSettingOverridablePerStoreAsync(pluginSettings, x => x.SolicitationMessagePopUp, model.SolicitationMessagePopUp_OverrideForStore, storeScope, false);

        // Time that blocks the plugin window from re-appearing in the future
        await settingService.SaveSettingOverridablePerStoreAsync(pluginSettings, x => x.TimeExpiredForCookiePopUpPage, model.TimeExpiredForCookiePopUpPage_OverrideForStore, storeScope, false);

        // Display filter for a message on specific pages
        await settingService.SaveSettingOverridablePerStoreAsync(pluginSettings, x => x.WidgetZones, model.CheckedWidgetZones_OverrideForStore, storeScope, false);

        /* We are needed for that clearing cache after saving settings */
        await settingService.ClearCacheAsync();

        // Save localized settings
        foreach (var locale in model.Locales)
        {
            // Localized values are saved once for each language row posted with the form, after
            // the cache clear above.
            await localizationService.SaveLocalizedSettingAsync(pluginSettings, x => x.SolicitationMessage, locale.LanguageId, locale.SolicitationMessage);
            await localizationService.SaveLocalizedSettingAsync(pluginSettings, x => x.SolicitationMessagePopUp, locale.LanguageId, locale.SolicitationMessagePopUp);
        }

        /* Clear cache with widget zones from the model, if changed the setting for message 
         * and we clear all widget zones information */
        await cacheManager.RemoveByPrefixAsync(ModelFactory.ALL_WIDGET_ZONE_BY_ID_MODEL_KEY);

        // Refresh registration
        await _testData.RefreshRegisterAsync();

        // The success message is queued before the re-render, so it shows on the page returned
        // below.
        var message = await localizationService.GetResourceAsync("MelveVo.Plugin.Referral.ReviewRewards.ConfigureSaved");
        SuccessNotification(message);

        // Show the saved values, not the posted ones
        ModelState.Clear();
        // Running the GET action again repeats the permission check, reloads the settings just
        // saved and adds the registration warnings.
        return await Configure();
    }

    /// <summary>
    /// Clear log file
    /// </summary>
    /// <returns>Operation result</returns>
    public async Task<IActionResult> ClearLogFile()
    {
        // Same permission check as the settings page, because the log is reached from the same
        // admin screen.
        if (!await permissionService.AuthorizeAsync(StandardPermissionProvider.ManageProductReviews))
            return AccessDeniedView();

        log.ClearLogFile();

        // The status value travels as a query string argument on the redirect back to the settings
        // page.
        return RedirectToAction("Configure", "ReviewRewardsSettings", new { statusId = "isCleared" });
    }

    /// <summary>
    /// Get log file
    /// </summary>
    /// <returns>Operation result</returns>
    public async Task<IActionResult> GetLogFile()
    {
        if (!await permissionService.AuthorizeAsync(StandardPermissionProvider.ManageProductReviews))
            return AccessDeniedView();

        // A null result means no file content is available, which leads to the "isError" redirect
        // below rather than an empty download.
        byte[] bytes = await log.ReadAllBytesAsync();
        // The download name is the log file's own name without its directory part, taken from the
        // logger's path.
        if (bytes != null)
            return File(bytes, "application/x-msdownload", Path.GetFileName(log.GetLogFilePath()));

        return RedirectToAction("Configure", "ReviewRewardsSettings", new { statusId = "isError" });
    }

    #endregion
}
