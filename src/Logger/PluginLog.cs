namespace MelveVo.Plugin.Referral.ReviewRewards.Logger;

public static class PluginLog
{
    /// <summary>
    /// The plug-in's system name, as in plugin.json; also its folder under ~/Plugins/
    /// </summary>
    public const string SystemName = "MelveVo.ReferralReviewRewards";
}
