/*
 * Defines two AutoMapper maps between the plugin's settings object and its admin settings model,
 * one for each direction. The model is filled from the settings, and the settings are built or
 * updated from the model. Members without a counterpart, or that must not be copied, are excluded
 * explicitly. The profile also reports its position in the mapper profile order.
 */
using AutoMapper;
using MelveVo.Plugin.Referral.ReviewRewards.Models;
using Nop.Core.Infrastructure.Mapper;

namespace MelveVo.Plugin.Referral.ReviewRewards.Mapper
{
    /// <summary>
    /// Represents AutoMapper configuration for admin area models
    /// </summary>
    public class AdminMapperConfiguration : Profile, IOrderedMapperProfile
    {
        /// <summary>
        /// Ctor
        /// </summary>
        public AdminMapperConfiguration()
        {
            // Settings to model: each listed model member is ignored, so AutoMapper leaves it
            // unset for other code to fill. This also keeps configuration validation from
            // reporting those members as unmapped.
            this.CreateMap<ReviewRewardsSettings, ReviewRewardsSettingsModel>()
               .ForMember(dest => dest.StoreUrl, opt => opt.Ignore())
        .ForMember(dest => dest.IsRegisted, opt => opt.Ignore())
        .ForMember(dest => dest.AddPointsMessageTemplateId, opt => opt.Ignore())
        .ForMember(dest => dest.RemovePointsMessageTemplateId, opt => opt.Ignore())
        .ForMember(dest => dest.Points_OverrideForStore, opt => opt.Ignore())
        .ForMember(dest => dest.PointsValidity_OverrideForStore, opt => opt.Ignore())
        .ForMember(dest => dest.CheckedWidgetZones_OverrideForStore, opt => opt.Ignore())
        .ForMember(dest => dest.Enabled_OverrideForStore, opt => opt.Ignore())
        .ForMember(dest => dest.EnablePopUpPageMessageOnlyOnMainPage_OverrideForStore, opt => opt.Ignore())
        .ForMember(dest => dest.EnablePopUpPageMessage_OverrideForStore, opt => opt.Ignore())
        .ForMember(dest => dest.SolicitationMessagePopUp_OverrideForStore, opt => opt.Ignore())
        .ForMember(dest => dest.SolicitationMessage_OverrideForStore, opt => opt.Ignore())
        .ForMember(dest => dest.TimeExpiredForCookiePopUpPage_OverrideForStore, opt => opt.Ignore())
        .ForMember(dest => dest.ActiveStoreScopeConfiguration, opt => opt.Ignore());


            // Model to settings: same-named members are copied by convention, but Version is never
            // taken from the model.
            this.CreateMap<ReviewRewardsSettingsModel, ReviewRewardsSettings>()
              .ForMember(dest => dest.Version, opt => opt.Ignore());
        }

        /// <summary>
        /// Order of this mapper implementation
        /// </summary>
        public int Order => 0;
    }
}
