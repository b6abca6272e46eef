namespace MelveVo.Plugin.Referral.ReviewRewards;

public static class ReviewRewardsDefaults
{
    /// <summary>
    /// Name of the view component for the admin area
    /// </summary>
    public const string ADMIN_VIEW_COMPONENTS_NAME = "ReviewRewardsAdmin";

    /// <summary>
    /// Name of the view component for the public store
    /// </summary>
    public const string PUBLIC_VIEW_COMPONENTS_NAME = "ReviewRewards";
}
