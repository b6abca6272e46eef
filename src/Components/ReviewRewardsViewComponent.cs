/*
 * Renders this plugin's storefront widgets, choosing one by the widget zone it is invoked for. The
 * header-menu zone gets a themed header widget. One configured zone gets a pop-up solicitation
 * message that is shown once per visitor and then suppressed by a cookie. Every other zone gets
 * the localized solicitation message. Each path returns empty content when the plugin is disabled
 * or the relevant message is blank, so nothing is drawn in those cases.
 */
using System;
using System.Threading.Tasks;
using MelveVo.Plugin.Referral.ReviewRewards.Helpers;
using MelveVo.Plugin.Referral.ReviewRewards.Logger;
using MelveVo.Plugin.Referral.ReviewRewards.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Services.Localization;
using Nop.Services.Stores;
using Nop.Web.Framework.Components;
using Nop.Web.Framework.Infrastructure;

namespace MelveVo.Plugin.Referral.ReviewRewards.Components
{
    [ViewComponent(Name = "ReviewRewards")] //The name to be used in controller Call
    public class ReviewRewardsViewComponent : NopViewComponent
    {
        #region Constants
        /// <summary>
        /// Presence of this cookie in the request, with any non-empty value, means the pop-up was
        /// already shown and suppresses it until the cookie expires.
        /// </summary>
        private const string POPUP_WINDOW_PAGE_COOKIE_NAME = "melvevo.reviewrewards.popupwindow";
        #endregion Constants

        #region Fields
        private readonly ILocalizationService _localizationService;
        private readonly IStoreContext _storeContext;
        private readonly IWorkContext _workContext;
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly ReviewRewardsSettings _pluginSettings;
        private readonly FNSLogger _logger;
        /// <summary>
        /// Read once from settings at construction; the logger is created with the same flag, so
        /// changing it later does not affect that logger.
        /// </summary>
        private bool _showDebugInfo;
        #endregion Fields

        #region Ctor
        public ReviewRewardsViewComponent(ILocalizationService localizationService,
            IStoreContext storeContext,
            IWorkContext workContext,
            IHttpContextAccessor httpContextAccessor,
            ReviewRewardsSettings pluginSettings)
        {
            _localizationService = localizationService;
            _storeContext = storeContext;
            _workContext = workContext;
            _httpContextAccessor = httpContextAccessor;
            _pluginSettings = pluginSettings;
            _showDebugInfo = _pluginSettings.showDebugInfo;
            _logger = new FNSLogger(_showDebugInfo);
        }
        #endregion Ctor

        #region Utilities
        private async Task DebugMessage(string message)
        {
            if (_showDebugInfo)
            {
                await _logger.LogMessageAsync(message);
            }
        }

        /// <summary>
        /// Sets the expiry from the setting in days; zero or a negative value means five years,
        /// while for example 7 expires seven days from now in server local time. HttpOnly keeps
        /// page scripts from reading it; only the server-side check uses it.
        /// </summary>
        private void InitiatePopUpCookies()
        {
            var options = new CookieOptions();
            options.HttpOnly = true;

            if (_pluginSettings.TimeExpiredForCookiePopUpPage <= 0)
            {
                options.Expires = DateTime.Now.AddYears(5);
            }
            else
            {
                options.Expires = DateTime.Now.AddDays(_pluginSettings.TimeExpiredForCookiePopUpPage);
            }

            var context = _httpContextAccessor.HttpContext;
            context.Response.Cookies.Delete(POPUP_WINDOW_PAGE_COOKIE_NAME);
            context.Response.Cookies.Append(POPUP_WINDOW_PAGE_COOKIE_NAME,"true", options);
        }

        private async Task<IViewComponentResult> HeaderMenuViewComponent()
        {
            string themesWidgetPath = await ResolveViewPathHelper.GetThemesPathAsync("HeaderMenuWidget");
            return View(themesWidgetPath);
        }

        private async Task<IViewComponentResult> ProductReviewsViewComponent()
        {
            var workingLanguage = await _workContext.GetWorkingLanguageAsync();
            var currentStore = await _storeContext.GetCurrentStoreAsync();
            // With returnDefaultValue true, the plain setting value is used when no localized
            // value exists for this language and store.
            var solicitationMessage = await _localizationService.GetLocalizedSettingAsync(_pluginSettings, x => x.SolicitationMessage, workingLanguage.Id, currentStore.Id, returnDefaultValue: true);

            // A blank message renders nothing rather than an empty themed view.
            if (string.IsNullOrWhiteSpace(solicitationMessage))
            {
                return Content("");
            }

            var solicitationModel = new SolicitationMessageModel()
            {
                SolicitationMessage = solicitationMessage
            };

            string themesWidgetPath = await ResolveViewPathHelper.GetThemesPathAsync("SolicitationMessage");

            return View(themesWidgetPath, solicitationModel);
        }

        private async Task<IViewComponentResult> PopUpWindowPageViewComponent()
        {
            if (!_pluginSettings.EnablePopUpPageMessage)
            {
                return Content("");
            }

            // Only visitors whose request lacks the cookie reach the message lookup below.
            if (!string.IsNullOrEmpty(_httpContextAccessor.HttpContext.Request.Cookies[POPUP_WINDOW_PAGE_COOKIE_NAME]))
            {
                return Content("");
            }

            var workingLanguage = await _workContext.GetWorkingLanguageAsync();
            var currentStore = await _storeContext.GetCurrentStoreAsync();
            var solicitationMessage = await _localizationService.GetLocalizedSettingAsync(_pluginSettings, x => x.SolicitationMessagePopUp, workingLanguage.Id, currentStore.Id, returnDefaultValue: true);

            if (string.IsNullOrWhiteSpace(solicitationMessage))
            {
                return Content("");
            }

            // The cookie is written only after a non-blank message is found, so a blank message
            // does not use up the single showing. It goes on this response, and this request still
            // renders the pop-up.
            InitiatePopUpCookies();

            var solicitationModel = new SolicitationMessageModel()
            {
                SolicitationMessage = solicitationMessage
            };

            string themesWidgetPath = await ResolveViewPathHelper.GetThemesPathAsync("PopUpWindow");

            return View(themesWidgetPath, solicitationModel);
        }

        #endregion Utilities

        public async Task<IViewComponentResult> InvokeAsync(string widgetZone)
        {
            // A disabled plugin or a missing zone name yields empty content before any logging or
            // lookup.
            if (!_pluginSettings.Enabled)
            {
                return Content("");
            }

            if (string.IsNullOrWhiteSpace(widgetZone))
            {
                return Content("");
            }

            await DebugMessage($"Trying to invoke 'melvevo.reviewrewards' widget zone '{widgetZone}'");

            // Zones are tested in order: header menu first, then the pop-up zone. That zone is the
            // home page top when the pop-up is limited to the main page, otherwise header-before
            // on every page. Any other zone, including the pop-up zone while the pop-up is
            // disabled, falls through to the solicitation message.
            if (widgetZone == PublicWidgetZones.HeaderMenuBefore)
                return await HeaderMenuViewComponent();
            if (_pluginSettings.EnablePopUpPageMessage && widgetZone == (_pluginSettings.EnablePopUpPageMessageOnlyOnMainPage ? PublicWidgetZones.HomepageTop : PublicWidgetZones.HeaderBefore))
                return await PopUpWindowPageViewComponent();
            return await ProductReviewsViewComponent();
        }
    }
}
