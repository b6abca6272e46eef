using MelveVo.Plugin.Referral.ReviewRewards.Models.Admin;
using Nop.Core.Caching;

namespace MelveVo.Plugin.Referral.ReviewRewards.Infrastructure.Cache;

public class ModelCacheEventConsumer
{
    /// <summary>
    /// Key for the widget zones of the plug-in
    /// </summary>
    /// <remarks>
    /// {0} : store ID
    /// {1} : language ID
    /// </remarks>
    public static CacheKey ReviewRewards_WidgetZone_CacheKey => new(ModelFactory.ALL_WIDGET_ZONE_BY_ID_MODEL_KEY + "{0}-{1}", ModelFactory.ALL_WIDGET_ZONE_BY_ID_MODEL_KEY);
}
