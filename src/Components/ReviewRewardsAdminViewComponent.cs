/*
 * Renders review approve or revert buttons into admin widget zones. A disabled plugin or a blank
 * zone yields empty content. In the review details zone, the review id is read from the
 * ProductReviewModel passed as additional data and the review is loaded. Its approval state then
 * picks the localized caption and confirmation message for the DetailsButton view. The review list
 * zone renders the ListButton view with no model, and every other zone gets empty content.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Nop.Core.Domain.Customers;
using Nop.Services.Catalog;
using Nop.Services.Configuration;
using Nop.Services.Customers;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Web.Areas.Admin.Models.Catalog;
using Nop.Web.Framework.Components;
using Nop.Web.Framework.Infrastructure;

using MelveVo.Plugin.Referral.ReviewRewards.Models;
using MelveVo.Plugin.Referral.ReviewRewards.Logger;

namespace MelveVo.Plugin.Referral.ReviewRewards.Components
{
    /// <summary>
    /// Represents a view component to display review approval buttons in the admin area
    /// </summary>
    [ViewComponent(Name = "ReviewRewardsAdmin")]
    public class ReviewRewardsAdminViewComponent : NopViewComponent
    {
        private readonly IProductService _productService;
        private readonly ILocalizationService _localizationService;
        private readonly ReviewRewardsSettings _pluginSettings;
        /// <summary>
        /// Created in the constructor with the debug flag, so it is tied to the setting read at
        /// that point.
        /// </summary>
        private readonly FNSLogger _logger;
        /// <summary>
        /// Gets a value indicating whether to log the message.
        /// </summary>
        private bool _showDebugInfo;

        public ReviewRewardsAdminViewComponent(
            IProductService productService,
            ILocalizationService localizationService,
            ReviewRewardsSettings pluginSettings,
            TestDataPlugin vsn
        )
        {
            _productService = productService;
            _localizationService = localizationService;
            _pluginSettings = pluginSettings;
            // Read once here, so the checks in LogMessage and InvokeAsync use the value captured
            // when the component was built.
            _showDebugInfo = _pluginSettings.showDebugInfo;
            _logger = new FNSLogger(_showDebugInfo);
        }
        
        /// <summary>
        /// Writes to the logger only while the debug flag is set; otherwise the message is dropped.
        /// </summary>
        private void LogMessage(string msgText)
        {
            if (_showDebugInfo)
            {
                _logger.LogMessage(msgText);
            }
        }

        /// <summary>
        /// For example, "DetailsButton" becomes "/Plugins/" + PluginLog.SystemName +
        /// "/Views/DetailsButton.cshtml".
        /// </summary>
        private string BuildViewPath(string viewName)
        {
            return "/Plugins/" + PluginLog.SystemName + "/Views/" + viewName + ".cshtml";
        }

        /// <summary>
        /// Prepare the view component to display
        /// </summary>
        /// <param name="widgetZone">Widget zone name</param>
        /// <param name="additionalData">Additional data</param>
        /// <returns>View component result</returns>
        public async Task<IViewComponentResult> InvokeAsync(string widgetZone, object additionalData)
        {
            // A disabled plugin renders nothing in any zone.
            if (!_pluginSettings.Enabled)
                return Content("");

            // Returning here also keeps a null zone away from the Equals calls below.
            if (String.IsNullOrWhiteSpace(widgetZone))
                return Content("");

            if (_showDebugInfo)
                LogMessage(string.Format("Rvcads Invoking. widgetZone = {0}", widgetZone));
            
            // Zone names are matched case-insensitively.
            if (widgetZone.Equals(AdminWidgetZones.ProductReviewDetailsButtons, StringComparison.InvariantCultureIgnoreCase))
            {

                int productReviewId = 0;

                // Null or any other type of additional data leaves the id at 0.
                if (additionalData is ProductReviewModel modelReview)
                {
                    productReviewId = modelReview.Id;
                }

                // An id of 0 means there is no usable review, so the database lookup is skipped.
                if (productReviewId == 0)
                {
                    return Content("");
                }

                var productReview = await _productService.GetProductReviewByIdAsync(productReviewId);
                // An id with no matching review renders nothing rather than a button.
                if (productReview == null)
                {

                    return Content("");
                }

                // An approved review gets the revert caption and message, and an unapproved one
                // gets the approve pair. IsApproved is passed along so the view can tell which
                // action applies.
                var model = new ProductReviewContentModel()
                {
                    ProductReviewId = productReview.Id,
                    ButtonCaption = productReview.IsApproved ? await _localizationService.GetResourceAsync("Admin.Referral.ReviewRewards.RevertReview") : await _localizationService.GetResourceAsync("Admin.Referral.ReviewRewards.ApproveReview"),
                    ConfirmationMessage = productReview.IsApproved ? await _localizationService.GetResourceAsync("Admin.Referral.ReviewRewards.RevertReview.Message") : await _localizationService.GetResourceAsync("Admin.Referral.ReviewRewards.ApproveReview.Message"),
                    IsApproved = productReview.IsApproved
                };

                return View(BuildViewPath("DetailsButton"), model);

            }

            if (widgetZone.Equals(AdminWidgetZones.ProductReviewListButtons, StringComparison.InvariantCultureIgnoreCase))
            {

                // The list button needs no per-review data, so no model is passed.
                return View(BuildViewPath("ListButton"));

            }

            // Any zone other than the two handled above renders empty content.
            return Content("");

        }

    }
}
