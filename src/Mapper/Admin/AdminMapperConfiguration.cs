/*
 * Registers AutoMapper maps between the plugin's review rewards settings and its admin settings
 * model, in both directions. From settings to model, the store URL, registration flag, message
 * template ids, the per-store override flags and the active store scope are ignored, so this map
 * leaves them unset and they are filled elsewhere. From model to settings, only Version is
 * ignored. Order 0 places this profile among the ordered mapper profiles.
 */
using AutoMapper;
using MelveVo.Plugin.Referral.ReviewRewards.Models.Admin;
using Nop.Core.Infrastructure.Mapper;

namespace MelveVo.Plugin.Referral.ReviewRewards.Mapper.Admin;

/// <summary>
/// Represents Referral program admin model mapping configuration for mapping profile
/// </summary>
public class AdminMapperConfiguration : Profile, IOrderedMapperProfile
{
    #region Ctor

    /// <summary>
    /// Maps are declared in the constructor because AutoMapper reads a profile's maps when the
    /// profile is built and added to the mapper configuration.
    /// </summary>
    public AdminMapperConfiguration()
    {
        //settings
        CreateMap<ReviewRewardsSettings, ReviewRewardsSettingsModel>()
            .ForMember(model => model.StoreUrl, options => options.Ignore())
            .ForMember(model => model.IsRegisted, options => options.Ignore())
            .ForMember(model => model.AddPointsMessageTemplateId, options => options.Ignore())
            .ForMember(model => model.RemovePointsMessageTemplateId, options => options.Ignore())
            .ForMember(model => model.Points_OverrideForStore, options => options.Ignore())
            .ForMember(model => model.PointsValidity_OverrideForStore, options => options.Ignore())
            .ForMember(model => model.CheckedWidgetZones_OverrideForStore, options => options.Ignore())
            .ForMember(model => model.Enabled_OverrideForStore, options => options.Ignore())
            .ForMember(model => model.EnablePopUpPageMessageOnlyOnMainPage_OverrideForStore, options => options.Ignore())
            .ForMember(model => model.EnablePopUpPageMessage_OverrideForStore, options => options.Ignore())
            .ForMember(model => model.SolicitationMessagePopUp_OverrideForStore, options => options.Ignore())
            .ForMember(model => model.SolicitationMessage_OverrideForStore, options => options.Ignore())
            .ForMember(model => model.TimeExpiredForCookiePopUpPage_OverrideForStore, options => options.Ignore())
            .ForMember(model => model.ActiveStoreScopeConfiguration, options => options.Ignore());

        // Ignoring Version means that mapping a model onto existing settings keeps their Version
        // value, while mapping onto a new instance leaves it at its default.
        CreateMap<ReviewRewardsSettingsModel, ReviewRewardsSettings>()
            .ForMember(settings => settings.Version, options => options.Ignore());
    }

    #endregion

    #region Properties

    /// <summary>
    /// Order of this mapper implementation
    /// </summary>
    public int Order => 0;

    #endregion
}
