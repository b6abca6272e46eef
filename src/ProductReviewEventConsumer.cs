/*
 * Grants or takes back reward points when a product review approval event arrives, then sends a
 * notification. The handler first checks the global reward points switch. It then loads this
 * plugin's settings for the review's store, resolves the customer and product, and localizes the
 * product name in the customer's stored language. An approved review adds the configured points
 * with an optional expiry; otherwise the same amount is subtracted with no expiry, and each branch
 * sends its own message template. The constructor reads the debug flag from the injected settings
 * and hands it to the logger it creates.
 */
using System;
using System.Threading.Tasks;
using MelveVo.Plugin.Referral.ReviewRewards.Logger;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Orders;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Customers;
using Nop.Services.Events;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Orders;
using MelveVo.Plugin.Referral.ReviewRewards.Services;

namespace MelveVo.Plugin.Referral.ReviewRewards;

public class ProductReviewEventConsumer : IConsumer<ProductReviewApprovedEvent>
{
    #region Fields

    private readonly ICustomerService _customerService;
    private readonly IProductService _productService;
    private readonly ISettingService _settingService;
    private readonly IRewardPointService _rewardPointService;
    private readonly ILocalizationService _localizationService;
    private readonly IWorkflowMessageService _workflowMessageService;
    private readonly IGenericAttributeService _genericAttributeService;
    private readonly RewardPointsSettings _rewardPointsSettings;
    /// <summary>
    /// Fixed once at construction from the injected settings, not from the per-store settings that
    /// the handler loads later.
    /// </summary>
    private bool _isDebugMode;
    private readonly FNSLogger _logger;

    #endregion

    #region Ctor

    public ProductReviewEventConsumer(ICustomerService customerService,
        IProductService productService,
        ISettingService settingService,
        IRewardPointService rewardPointService,
        ILocalizationService localizationService,
        IWorkflowMessageService workflowMessageService,
        IGenericAttributeService genericAttributeService,
        RewardPointsSettings rewardPointsSettings,
        ReviewRewardsSettings reviewRewardsSettings)
    {
        _customerService = customerService;
        _productService = productService;
        _settingService = settingService;
        _rewardPointService = rewardPointService;
        _localizationService = localizationService;
        _workflowMessageService = workflowMessageService;
        _genericAttributeService = genericAttributeService;
        _rewardPointsSettings = rewardPointsSettings;
        _isDebugMode = reviewRewardsSettings.showDebugInfo;
        _logger = new FNSLogger(_isDebugMode);
    }

    #endregion

    private async Task LogMessageAsync(string message)
    {
        // Returns before reaching the logger when debug mode was off at construction.
        if (!_isDebugMode)
            return; 

        await _logger.LogMessageAsync(message);
    }

    #region Methods

    /// <summary>
    /// Handle event
    /// </summary>
    /// <param name="eventMessage">Event message</param>
    public async Task HandleEventAsync(ProductReviewApprovedEvent eventMessage)
    {
        //get notification settings
        var productReview = eventMessage.ProductReview;

        // Exits before any settings or entities are loaded when the event carries no review or
        // reward points are disabled globally.
        if (productReview == null || !_rewardPointsSettings.Enabled)
            return;

        // Loaded for the review's store, so Enabled, Points and PointsValidity can differ from the
        // instance injected into the constructor.
        var settings = await _settingService.LoadSettingAsync<ReviewRewardsSettings>(productReview.StoreId);

        // Only a zero amount is skipped; any other value, including a negative one, carries on to
        // the add or remove branch.
        if (!settings.Enabled || settings.Points == 0)
            return;

        var customer = await _customerService.GetCustomerByIdAsync(productReview.CustomerId);
        var product = await _productService.GetProductByIdAsync(productReview.ProductId);

        // Unregistered customers get no points; the registration check runs last because it needs
        // the loaded customer.
        if (customer == null || product == null || !await _customerService.IsRegisteredAsync(customer))
            return;

        var languageId = await _genericAttributeService.GetAttributeAsync<int>(customer, NopCustomerDefaults.LanguageIdAttribute, productReview.StoreId);

        //get the localized product name
        var productName = await _localizationService.GetLocalizedAsync(product, x => x.Name, languageId);

        //approved review
        if (productReview.IsApproved)
        {
            // PointsValidity is nullable, and a null, zero or negative value compares false, so no
            // expiry is set; for example, 30 gives UtcNow plus 30 days.
            var endDate = settings.PointsValidity > 0
                ? (DateTime?)DateTime.UtcNow.AddDays(settings.PointsValidity.Value)
                : null;

            //create reward points history entry with the message
            await _rewardPointService.AddRewardPointsHistoryEntryAsync(customer, settings.Points, productReview.StoreId,
                string.Format(await _localizationService.GetResourceAsync("Plugins.MelveVo.ReviewRewards.RewardPoints.Message"), productName),
                endDate: endDate);

            //send notification
            await _workflowMessageService.SendReviewRewardsNotificationsAsync(productReview, MessageTemplateAddPoints.SystemName);
        }
        else
        {
            // Subtracts the store's current Points value, so with Points at 50 the entry is -50,
            // whatever amount was granted earlier; no end date is passed.
            await _rewardPointService.AddRewardPointsHistoryEntryAsync(customer, -settings.Points, productReview.StoreId,
                string.Format(await _localizationService.GetResourceAsync("Plugins.MelveVo.ReviewRewards.RewardPoints.RemoveMessage"), productName));

            //send notification
            await _workflowMessageService.SendReviewRewardsNotificationsAsync(productReview, MessageTemplateRemovePoints.SystemName);
        }
    }

    #endregion
}
