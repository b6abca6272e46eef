/*
 * Per-store configuration for the review rewards plugin, loaded through the setting service as an
 * ISettings type: a point amount, an optional validity, pop-up solicitation options, widget zones
 * and registration fields.
 */
using Nop.Core.Configuration;

namespace MelveVo.Plugin.Referral.ReviewRewards;

/// <summary>
/// MelveVo.Plugin.Referral.ReviewRewardsSettings
/// </summary>
public class ReviewRewardsSettings : ISettings
{
    /// <summary>
    /// Gets or sets a value indicating whether the plugin is enabled
    /// </summary>
    public bool Enabled { get; set; }

    public int Points { get; set; }

    /// <summary>
    /// Nullable, so a store can leave the validity unset.
    /// </summary>
    public int? PointsValidity { get; set; }

    public bool EnablePopUpPageMessage { get; set; }

    public bool EnablePopUpPageMessageOnlyOnMainPage { get; set; }

    public string SolicitationMessagePopUp { get; set; }

    public string WidgetZones { get; set; }

    public string SolicitationMessage { get; set; }

    public int TimeExpiredForCookiePopUpPage { get; set; }

    public bool showDebugInfo { get; set; }

    public string SerialNumber { get; set; }

    public int Version { get; set; }
}
