/*
 * Carries the review-rewards plugin's settings between the admin settings page and the code that
 * loads and saves them. Most settings come with an _OverrideForStore flag for multi-store editing.
 * Per-language copies of the two solicitation messages are kept in Locales. The option lists are
 * created in the constructor so a fresh instance has no null lists.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Referral.ReviewRewards.Models.Admin
{   
    /// <summary>
    /// Represents plugin settings model
    /// </summary>
    public record ReviewRewardsSettingsModel : BaseNopModel, ISettingsModel, ILocalizedModel<ReviewRewardsSettingsModel.ReviewRewardsLocalizedModel>
    {
        #region Ctor

        /// <summary>
        /// The lists are created here so views and binders can enumerate AvailableWidgetZones and
        /// Locales right away. CheckedWidgetZones is not set here and stays null until something
        /// assigns it.
        /// </summary>
        public ReviewRewardsSettingsModel()
        {
            AvailableWidgetZones = new List<string>();
            Locales = new List<ReviewRewardsLocalizedModel>();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Holds the store scope the form is being edited under, which decides whether the
        /// _OverrideForStore flags apply.
        /// </summary>
        public int ActiveStoreScopeConfiguration
        {
            get;
            set;
        }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Referral.ReviewRewards.Settings.Enabled")]
        public bool Enabled { get; set; }

        /// <summary>
        /// Each _OverrideForStore flag pairs with the property that has the same prefix. It marks
        /// whether that value is kept for the selected store rather than shared by all stores.
        /// </summary>
        public bool Enabled_OverrideForStore { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Referral.ReviewRewards.Settings.Points")]
        public int Points { get; set; }

        public bool Points_OverrideForStore { get; set; }

        /// <summary>
        /// Being nullable lets the field be left empty. The UIHint picks the Int32Nullable editor
        /// template to render it.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Referral.ReviewRewards.Settings.PointsValidity")]
        [UIHint("Int32Nullable")]
        public int? PointsValidity { get; set; }

        public bool PointsValidity_OverrideForStore { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Referral.ReviewRewards.Settings.EnablePopUpPageMessage")]
        public bool EnablePopUpPageMessage { get; set; }

        public bool EnablePopUpPageMessage_OverrideForStore { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Referral.ReviewRewards.Settings.EnablePopUpPageMessageOnlyOnMainPage")]
        public bool EnablePopUpPageMessageOnlyOnMainPage { get; set; }

        public bool EnablePopUpPageMessageOnlyOnMainPage_OverrideForStore { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Referral.ReviewRewards.Settings.TimeExpiredForCookiePopUpPage")]
        public int TimeExpiredForCookiePopUpPage { get; set; }

        public bool TimeExpiredForCookiePopUpPage_OverrideForStore { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Referral.ReviewRewards.Settings.SolicitationMessagePopUp")]
        public string SolicitationMessagePopUp { get; set; }

        public bool SolicitationMessagePopUp_OverrideForStore { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Referral.ReviewRewards.Settings.SolicitationMessage")]
        public string SolicitationMessage { get; set; }

        public bool SolicitationMessage_OverrideForStore { get; set; }

        /// <summary>
        /// A single string that sits beside the zone list and the checked-zone array.
        /// </summary>
        public string WidgetZones { get; set; }

        /// <summary>
        /// The display label sits on the list of zones that can be chosen.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Referral.ReviewRewards.Settings.WidgetZones")]
        public IList<string> AvailableWidgetZones { get; set; }

        /// <summary>
        /// Holds the chosen zones. A single _OverrideForStore flag covers the whole selection.
        /// </summary>
        public string[] CheckedWidgetZones { get; set; }

        public bool CheckedWidgetZones_OverrideForStore { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Referral.ReviewRewards.Settings.SerialNumber")]
        public string SerialNumber { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Referral.ReviewRewards.Settings.showDebugInfo")]
        public bool showDebugInfo { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Referral.ReviewRewards.Settings.StoreUrl")]
        
        public string StoreUrl { get; set; }              

        public int AddPointsMessageTemplateId { get; set; }

        public int RemovePointsMessageTemplateId { get; set; }
        public bool IsRegisted { get; set; }

        /// <summary>
        /// Holds one entry per language, as ILocalizedModel requires.
        /// </summary>
        public IList<ReviewRewardsLocalizedModel> Locales { get; set; }

        /// <summary>
        /// Uses the same resource keys as the top-level message properties, so each language's
        /// fields get the same labels.
        /// </summary>
        public class ReviewRewardsLocalizedModel : ILocalizedLocaleModel
        {
            [NopResourceDisplayName("Admin.MelveVo.Plugin.Referral.ReviewRewards.Settings.SolicitationMessage")]
            public string SolicitationMessage { get; set; }

            [NopResourceDisplayName("Admin.MelveVo.Plugin.Referral.ReviewRewards.Settings.SolicitationMessagePopUp")]
            public string SolicitationMessagePopUp { get; set; }


            /// <summary>
            /// Ties the two message texts to the language they belong to.
            /// </summary>
            public int LanguageId { get; set; }
        }

        #endregion
    }
}
