namespace MelveVo.Plugin.Referral.ReviewRewards.Models.Admin;

public static class ModelFactory
{
    /// <summary>
    /// Prefix of the cached widget zones of every store and language
    /// </summary>
    public const string ALL_WIDGET_ZONE_BY_ID_MODEL_KEY = "MelveVo.ReviewRewards.widgetzones.";
}
