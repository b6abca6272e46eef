/*
 * Serves the plugin's admin configuration page. The GET Configure action loads
 * ReviewRewardsSettings for the active store scope and maps them to a model. It then adds widget
 * zones read from an XML file, per-language messages, per-store override flags and message
 * template ids, and renders the Configure view. The POST action normalizes the posted values,
 * saves global, store-overridable and localized settings, clears caches and renders the page again
 * through the GET action. Two more actions clear or download the FNSLogger log file, and every
 * action first checks the ManageProductReviews permission.
 */
using MelveVo.Plugin.Referral.ReviewRewards.Logger;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using MelveVo.Plugin.Referral.ReviewRewards.Domain;
using MelveVo.Plugin.Referral.ReviewRewards.Models;
using MelveVo.Plugin.Referral.ReviewRewards.Services;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Domain.Messages;
using Nop.Core.Infrastructure;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Messages;
using Nop.Services.Security;
using Nop.Web.Areas.Admin.Infrastructure.Mapper.Extensions;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace MelveVo.Plugin.Referral.ReviewRewards.Controllers
{
    /// <summary>
    /// Only admins reach these actions, in the Admin area; each action also requires
    /// ManageProductReviews and otherwise returns the access denied view.
    /// </summary>
    [AuthorizeAdmin]
    [Area(AreaNames.Admin)]
    public class ReviewRewardsSettingsController : BasePluginController
    {
        private readonly ISettingService _settingService;
        private readonly ILanguageService _languageService;
        private readonly ILocalizationService _localizationService;
        private readonly IMessageTemplateService _messageTemplateService;
        private readonly IPermissionService _permissionService;
        private readonly IStoreContext _storeContext;
        private readonly IStaticCacheManager _cacheManager;
        /// <summary>
        /// Built in the constructor rather than injected, so each controller instance has its own;
        /// its IsExpired, IsRegisted and StoreUrl feed the model and the notifications.
        /// </summary>
        private readonly TestDataPlugin _testDataPlugin;
        private readonly FNSLogger _fNSLogger;
        private bool showDebugInfo;

        public ReviewRewardsSettingsController(ISettingService settingService, ILanguageService languageService, ILocalizationService localizationService,
            IMessageTemplateService messageTemplateService, IPermissionService permissionService, IStoreContext storeContext, IStaticCacheManager cacheManager)
        {
            this._settingService = settingService;
            this._languageService = languageService;
            this._localizationService = localizationService;
            this._messageTemplateService = messageTemplateService;
            this._permissionService = permissionService;
            this._storeContext = storeContext;
            this._testDataPlugin = new TestDataPlugin();
            this._cacheManager = cacheManager;
            // showDebugInfo is not assigned anywhere in this class, so the logger receives the
            // field's default value of false.
            _fNSLogger = new FNSLogger(showDebugInfo);
        }
        /// <summary>
        /// Builds a view path inside the plugin folder; for example "Configure" gives
        /// ~/Plugins/MelveVo.Plugin.Referral.ReviewRewards/Views/Configure.cshtml.
        /// </summary>
        private string GetView(string name)
        {
            return "~/Plugins/MelveVo.Plugin.Referral.ReviewRewards/Views/" + name + ".cshtml";
        }
        /// <summary>
        /// Collects the widget zone names offered on the settings page from an XML file under
        /// App_Data.
        /// </summary>
        private IList<string> GetWidgetZones()
        {
            IList<string> result = new List<string>();
            var filePath = EngineContext.Current.Resolve<INopFileProvider>()
                .MapPath(@"~/App_Data/Localization/StandardResourcesAndWidgetZone.lms");
            try
            {
                using (XmlTextReader reader = new XmlTextReader(filePath))
                {
                    // With XmlResolver set to null the reader does not resolve external DTDs or
                    // entities referenced by the file.
                    reader.XmlResolver = null;
                    while (reader.Read())
                    {
                        switch (reader.NodeType)
                        {
                            // Every text node becomes one zone, whatever element encloses it, so
                            // <z><n>a</n><n>b</n></z> yields a and b.
                            case XmlNodeType.Text:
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
            catch (Exception exc)
            {
                // On any error the exception is logged and the entries read before the failure are
                // still returned, so the list may be partial or empty.
                var logger = EngineContext.Current.Resolve<ILogger>();
                logger?.Error(exc.Message, exc);
            }
            return result;
        }

        /// <summary>
        /// Adds at most one error notification: an expired state gives PlgunIsExpired whether or
        /// not registered, a state that is not expired but not registered gives NotRegisted, and
        /// one that is not expired and is registered adds nothing.
        /// </summary>
        private void TestDataPlugin()
        {
            if (!_testDataPlugin.IsExpired)
            {
                if (_testDataPlugin.IsRegisted)
                    return;
                this.ErrorNotification(_localizationService.GetResource(Constants.NotRegisted), true);
            }
            else
            {
                this.ErrorNotification(_localizationService.GetResource(Constants.PlgunIsExpired), true);
            }
        }

        public IActionResult Configure()
        {
            if (!_permissionService.Authorize(StandardPermissionProvider.ManageProductReviews))
                return AccessDeniedView();

            // Runs the locale resource update on every GET of the page, before the settings are
            // read.
            new InstallLocaleResources(Constants.locales, false).Update();

            //load settings for a chosen store scope
            var storeScope = _storeContext.ActiveStoreScopeConfiguration;
            // storeScope is 0 when the admin edits all stores and otherwise is the chosen store's
            // id; the loaded values are for that scope.
            var pluginSettings = _settingService.LoadSetting<ReviewRewardsSettings>(storeScope);
            var model = pluginSettings.ToSettingsModel<ReviewRewardsSettingsModel>();
            model.ActiveStoreScopeConfiguration = storeScope;

            model.IsRegisted = _testDataPlugin.IsRegisted;
            model.StoreUrl = _testDataPlugin.StoreUrl;

            foreach (var widgetZone in GetWidgetZones())
            {
                model.AvailableWidgetZones.Add(widgetZone);
            }

            // Fills one locale entry per language with the two localized solicitation messages
            // saved for that language.
            AddLocales(_languageService, model.Locales, (locale, languageId) =>
            {
                locale.SolicitationMessage = _localizationService.GetLocalizedSetting(pluginSettings, x => x.SolicitationMessage, languageId, 0, false, false);
                locale.SolicitationMessagePopUp = _localizationService.GetLocalizedSetting(pluginSettings, x => x.SolicitationMessagePopUp, languageId, 0, false, false);


            });

            // Each flag tells whether a store-specific value exists for that setting; with
            // storeScope 0 the flags keep their default values.
            if (storeScope > 0)
            {
                model.Enabled_OverrideForStore = _settingService.SettingExists(pluginSettings, x => x.Enabled, storeScope);
                model.Points_OverrideForStore = _settingService.SettingExists(pluginSettings, x => x.Points, storeScope);
                model.PointsValidity_OverrideForStore = _settingService.SettingExists(pluginSettings, x => x.PointsValidity, storeScope);
                model.EnablePopUpPageMessage_OverrideForStore = _settingService.SettingExists(pluginSettings, x => x.EnablePopUpPageMessage, storeScope);
                model.EnablePopUpPageMessageOnlyOnMainPage_OverrideForStore = _settingService.SettingExists(pluginSettings, x => x.EnablePopUpPageMessageOnlyOnMainPage, storeScope);
                model.SolicitationMessagePopUp_OverrideForStore = _settingService.SettingExists(pluginSettings, x => x.SolicitationMessagePopUp, storeScope);
                model.SolicitationMessage_OverrideForStore = _settingService.SettingExists(pluginSettings, x => x.SolicitationMessage, storeScope);
                model.CheckedWidgetZones_OverrideForStore = _settingService.SettingExists(pluginSettings, x => x.WidgetZones, storeScope);
                model.TimeExpiredForCookiePopUpPage_OverrideForStore = _settingService.SettingExists(pluginSettings, x => x.TimeExpiredForCookiePopUpPage, storeScope);
            }

            // Template lookups use store 0 and keep the first match's id; if there is no match,
            // the id keeps its default.
            var addPointsTemplate = _messageTemplateService.GetMessageTemplatesByName(MessageTemplateAddPoints.SystemName, 0).FirstOrDefault();
            if (addPointsTemplate != null)
            {
                model.AddPointsMessageTemplateId = addPointsTemplate.Id;
            }
            var removePointsTemplate = _messageTemplateService.GetMessageTemplatesByName(MessageTemplateRemovePoints.SystemName, 0).FirstOrDefault();
            if (removePointsTemplate != null)
            {
                model.RemovePointsMessageTemplateId = removePointsTemplate.Id;
            }

            // Runs after the model is built, so any expiry or registration error is shown with
            // this view.
            TestDataPlugin();

            return View(GetView("Configure"), model);
        }

        [HttpPost]
        public IActionResult Configure(ReviewRewardsSettingsModel model)
        {
            if (!_permissionService.Authorize(StandardPermissionProvider.ManageProductReviews))
                return AccessDeniedView();

            // Invalid posted data is not saved; the GET action rebuilds the page from the stored
            // settings.
            if (!ModelState.IsValid)
                return Configure();

            //load settings for a chosen store scope
            var storeScope = _storeContext.ActiveStoreScopeConfiguration;
            var pluginSettings = _settingService.LoadSetting<ReviewRewardsSettings>(storeScope);

            // Copies the posted values over the loaded settings; the checks below then adjust them
            // before saving.
            pluginSettings = model.ToSettings(pluginSettings);
            // Negative points are stored as 0, so -5 becomes 0.
            if (pluginSettings.Points < 0)
            {
                pluginSettings.Points = 0;
            }
            // A zero or negative value falls back to 1825, so 0 or -1 is saved as 1825.
            if (pluginSettings.TimeExpiredForCookiePopUpPage <= 0)
            {
                pluginSettings.TimeExpiredForCookiePopUpPage = 1825;
            }
            var zones = "";
            if (model.CheckedWidgetZones != null)
            {
                zones = string.Join(",", model.CheckedWidgetZones);
            }

            // A trailing comma is appended only when zones is not blank, so checked zones a and b
            // are stored as "a,b," and an empty or null selection as "".
            pluginSettings.WidgetZones = zones + (!string.IsNullOrWhiteSpace(zones) ? "," : "");
            // A null or empty serial number becomes ""; other values are trimmed, so " X1 "
            // becomes "X1".
            pluginSettings.SerialNumber = string.IsNullOrEmpty(model.SerialNumber) ? "" : model.SerialNumber.Trim();

            // Store id 0 is used for these two values, so they apply to all stores whatever scope
            // is chosen.
            _settingService.SaveSetting(pluginSettings, x => x.showDebugInfo, 0, false);
            _settingService.SaveSetting(pluginSettings, x => x.SerialNumber, 0, false);

            // Each call stores the value for storeScope when its override flag is set or the scope
            // is all stores, and otherwise drops the store-specific value; false defers cache
            // clearing to the single ClearCache call below.
            _settingService.SaveSettingOverridablePerStore(pluginSettings, x => x.Enabled, model.Enabled_OverrideForStore, storeScope, false);
            _settingService.SaveSettingOverridablePerStore(pluginSettings, x => x.Points, model.Points_OverrideForStore, storeScope, false);
            _settingService.SaveSettingOverridablePerStore(pluginSettings, x => x.PointsValidity, model.PointsValidity_OverrideForStore, storeScope, false);
            _settingService.SaveSettingOverridablePerStore(pluginSettings, x => x.EnablePopUpPageMessage, model.EnablePopUpPageMessage_OverrideForStore, storeScope, false);
            _settingService.SaveSettingOverridablePerStore(pluginSettings, x => x.EnablePopUpPageMessageOnlyOnMainPage, model.EnablePopUpPageMessageOnlyOnMainPage_OverrideForStore, storeScope, false);
            _settingService.SaveSettingOverridablePerStore(pluginSettings, x => x.SolicitationMessage, model.SolicitationMessage_OverrideForStore, storeScope, false);
            _settingService.SaveSettingOverridablePerStore(pluginSettings, x => x.SolicitationMessagePopUp, model.SolicitationMessagePopUp_OverrideForStore, storeScope, false);
            _settingService.SaveSettingOverridablePerStore(pluginSettings, x => x.TimeExpiredForCookiePopUpPage, model.TimeExpiredForCookiePopUpPage_OverrideForStore, storeScope, false);
            _settingService.SaveSettingOverridablePerStore(pluginSettings, x => x.WidgetZones, model.CheckedWidgetZones_OverrideForStore, storeScope, false);
                       

            _settingService.ClearCache();

            // Localization. For resources that have just a name.
            foreach (var localized in model.Locales)
            {
                // Localized messages are saved per language against the settings object and do not
                // depend on storeScope.
                _localizationService.SaveLocalizedSetting(pluginSettings,
                    x => x.SolicitationMessage,
                    localized.LanguageId,
                    localized.SolicitationMessage);
                _localizationService.SaveLocalizedSetting(pluginSettings,
                    x => x.SolicitationMessagePopUp,
                    localized.LanguageId,
                    localized.SolicitationMessagePopUp);
            }

            //now clear cache
            _cacheManager.RemoveByPattern(ModelCacheEventConsumer.NPD_CATEGORY_PICTURES_MODEL_KEY);

            // Runs after the serial number is saved and before the page is rebuilt, which reads
            // IsRegisted and StoreUrl from _testDataPlugin.
            _testDataPlugin.RefreshRegister();

            // Added before Configure() runs, so it appears on the same page as any expiry or
            // registration error.
            SuccessNotification(_localizationService.GetResource(Constants.Updated), true);

            // The page is rendered directly instead of redirecting, so the response still answers
            // the POST request.
            return Configure();

        }


        /// <summary>
        /// Empties the FNSLogger log file and redirects to the configuration page.
        /// </summary>
        public IActionResult ClearLogFile()
        {
            if (!_permissionService.Authorize(StandardPermissionProvider.ManageProductReviews))
                return AccessDeniedView();

            _fNSLogger.ClearLogFile();
            return RedirectToAction("Configure", "ReviewRewardsSettings");
        }

        /// <summary>
        /// Sends the log file as a text/plain download named after the file on disk; if the file
        /// does not exist, the admin is redirected to the configuration page.
        /// </summary>
        public IActionResult GetLogFile()
        {
            if (!_permissionService.Authorize(StandardPermissionProvider.ManageProductReviews))
                return AccessDeniedView();

            var filePath = _fNSLogger.GetLogFilePath();
            if (System.IO.File.Exists(filePath))
            {
                // The whole file is read into memory before it is returned.
                var bytes = System.IO.File.ReadAllBytes(filePath);
                return File(bytes, "text/plain", System.IO.Path.GetFileName(filePath));
            }
            else
            {
                return RedirectToAction("Configure", "ReviewRewardsSettings");
            }
        }
    }
}
