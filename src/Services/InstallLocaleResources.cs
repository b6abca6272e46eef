/*
 * Keeps the plug-in's locale resource names and their English texts in one dictionary and writes
 * them through nopCommerce's localization service. Install writes them all, update adds only what
 * each language lacks, and uninstall deletes the names that match a prefix. The services are
 * resolved from EngineContext on each call, so these static methods need a running engine.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Nop.Core.Infrastructure;
using Nop.Services.Localization;

namespace MelveVo.Plugin.Referral.ReviewRewards.Services;

/// <summary>
/// The plug-in's locale resources
/// </summary>
public static class InstallLocaleResources
{
    /// <summary>
    /// Most keys are built on these two prefixes. Because uninstall matches by StartsWith, passing
    /// PREFIX deletes the keys built on it but not the SETTINGS ones, which begin with "Admin.".
    /// </summary>
    private const string PREFIX = "MelveVo.Plugin.Referral.ReviewRewards.";
    private const string SETTINGS = "Admin.MelveVo.Plugin.Referral.ReviewRewards.Settings.";

    /// <summary>
    /// Index initializers overwrite, so a key listed twice keeps its last text without an error;
    /// the {0} in the two RewardPoints texts is left for the caller to fill.
    /// </summary>
    private static readonly Dictionary<string, string> Resources = new()
    {
        ["Review.Rewards.Menu.ReviewRewardsMenu"] = "Review rewards",
        ["Review.Rewards.Menu.ReviewHistory"] = "Review history",
        ["Review.Rewards.Menu.Configuration"] = "Configuration",
        [PREFIX + "Configure.AccessDenied.Warning"] = "The licence of the review rewards plug-in has expired.",
        [PREFIX + "Configure.AccessDenied.Information"] = "The review rewards plug-in is not registered: enter a valid serial number.",
        [PREFIX + "ConfigureSaved"] = "The settings have been saved.",
        [PREFIX + "Conf.Button.Text"] = "Reviews",
        [PREFIX + "OverrideForStore"] = "Own value for this store",
        [PREFIX + "IsRegisted"] = "Registered",
        [PREFIX + "MessageTemplates"] = "Message templates",
        [PREFIX + "MessageTemplateAddPoints"] = "Points added",
        [PREFIX + "MessageTemplateRemovePoints"] = "Points removed",
        [PREFIX + "Language"] = "Language",
        [PREFIX + "Save"] = "Save",
        [PREFIX + "GetLogFile"] = "Download the debug log",
        [PREFIX + "ClearLogFile"] = "Clear the debug log",
        [PREFIX + "HeaderMenu"] = "Reward points for reviews",
        [PREFIX + "PopUp.Close"] = "Close",
        [PREFIX + "Reviews.Product"] = "Product",
        [PREFIX + "Reviews.Customer"] = "Customer",
        [PREFIX + "Reviews.Title"] = "Title",
        [PREFIX + "Reviews.ReviewText"] = "Review text",
        [PREFIX + "Reviews.Rating"] = "Rating",
        [PREFIX + "Reviews.IsApproved"] = "Approved",
        [PREFIX + "Reviews.CreatedOn"] = "Created on",
        [PREFIX + "Reviews.Previous"] = "Previous",
        [PREFIX + "Reviews.Next"] = "Next",
        [SETTINGS + "Enabled"] = "Enabled",
        [SETTINGS + "Points"] = "Points for an approved review",
        [SETTINGS + "PointsValidity"] = "Points are valid for (days)",
        [SETTINGS + "EnablePopUpPageMessage"] = "Show the pop-up message",
        [SETTINGS + "EnablePopUpPageMessageOnlyOnMainPage"] = "Pop-up on the home page only",
        [SETTINGS + "TimeExpiredForCookiePopUpPage"] = "Show the pop-up again after (days)",
        [SETTINGS + "SolicitationMessagePopUp"] = "Pop-up message",
        [SETTINGS + "SolicitationMessage"] = "Solicitation message",
        [SETTINGS + "WidgetZones"] = "Widget zones",
        [SETTINGS + "SerialNumber"] = "Serial number",
        [SETTINGS + "showDebugInfo"] = "Write the debug log",
        [SETTINGS + "StoreUrl"] = "Store URL",
        ["Admin.Referral.ReviewRewards.ApproveReview"] = "Approve and reward",
        ["Admin.Referral.ReviewRewards.ApproveReview.Message"] = "Approve this review and give the customer the reward points?",
        ["Admin.Referral.ReviewRewards.RevertReview"] = "Revert the approval",
        ["Admin.Referral.ReviewRewards.RevertReview.Message"] = "Revert the approval of this review and take the reward points back?",
        ["Admin.Referral.ReviewRewards.DisapproveSelected"] = "Disapprove selected (points taken back)",
        ["Plugins.MelveVo.ReviewRewards.RewardPoints.Message"] = "Reward points for your review of {0}",
        ["Plugins.MelveVo.ReviewRewards.RewardPoints.RemoveMessage"] = "Reward points taken back for your review of {0}",
        ["Plugins.Referral.ReviewRewards.timerexpiredmessage"] = "the licence has expired.",
        ["Plugins.Referral.ReviewRewards.noregistedlicense"] = "the licence is not registered."
    };

    public static async Task InstallAsync()
    {
        // With no language id, nopCommerce writes each text for every language and replaces texts
        // that are already there, so an install resets edited translations to these English ones.
        await EngineContext.Current.Resolve<ILocalizationService>().AddOrUpdateLocaleResourceAsync(Resources);
    }

    /// <summary>
    /// Adds the resources that a language misses, and changes none
    /// </summary>
    public static async Task UpdateAsync()
    {
        var localizationService = EngineContext.Current.Resolve<ILocalizationService>();
        // Passing true includes hidden languages, so unpublished ones get the texts as well.
        foreach (var language in await EngineContext.Current.Resolve<ILanguageService>().GetAllLanguagesAsync(true))
        {
            var missing = new Dictionary<string, string>();
            foreach (var resource in Resources)
            {
                // The last argument makes an absent key give "" rather than its own name, and
                // logging is off. A resource stored with an empty value therefore counts as
                // missing too and is rewritten.
                if (string.IsNullOrEmpty(await localizationService.GetResourceAsync(resource.Key, language.Id, false, "", true)))
                    missing.Add(resource.Key, resource.Value);
            }
            // Only this language is written; e.g. a language that lacks 3 of the keys gets exactly
            // those 3, and one that lacks none gets a call with an empty dictionary.
            await localizationService.AddOrUpdateLocaleResourceAsync(missing, language.Id);
        }
    }

    /// <summary>
    /// Deletes the plug-in's resources whose names start with the prefix ("" for all of them)
    /// </summary>
    public static async Task UnInstallAsync(string prefix)
    {
        // The key list is built before the call, and only this dictionary's keys can be deleted;
        // e.g. "Review.Rewards.Menu." deletes the three menu keys, and a null prefix throws in
        // StartsWith.
        await EngineContext.Current.Resolve<ILocalizationService>().DeleteLocaleResourcesAsync(Resources.Keys.Where(key => key.StartsWith(prefix)).ToList());
    }
}
