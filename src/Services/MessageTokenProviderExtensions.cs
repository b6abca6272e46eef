/*
 * Extends the message token provider so a product-review message gets one extra token; settings
 * are resolved through the engine's service container and loaded for the review's store.
 */
using MelveVo.Plugin.Referral.ReviewRewards;
using Nop.Core.Domain.Catalog;
using Nop.Core.Infrastructure;
using Nop.Services.Configuration;
using Nop.Services.Messages;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Referral.ReviewRewards.Services;

public static class MessageTokenProviderExtensions
{
    public static async Task AddReviewRewardsTokensAsync(this IMessageTokenProvider messageTokenProvider,
            IList<Token> tokens, ProductReview productReview)
    {
        // Passing the review's StoreId lets store-specific setting values apply.
        var settings = await EngineContext.Current.Resolve<ISettingService>().LoadSettingAsync<ReviewRewardsSettings>(productReview.StoreId);

        tokens.Add(new Token("ActivePointsValidity", settings.Points.ToString()));
    }
}
