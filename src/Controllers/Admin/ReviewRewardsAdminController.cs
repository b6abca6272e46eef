/*
 * Admin controller for product reviews: it toggles or bulk-disapproves review approval and serves
 * a review tab for admin entity pages along with that tab's data-table list. Every action first
 * checks the ManageProductReviews permission. A status change saves the review through the product
 * service, then recomputes the product's review totals, then publishes a
 * ProductReviewApprovedEvent, in that order, so any handler runs after the totals are updated. The
 * tab view and its list both get their models from the review model factory, and the view is
 * loaded from the plugin's own folder through GetTemplateRoute.
 */
using MelveVo.Plugin.Referral.ReviewRewards.Factories.Admin;
using MelveVo.Plugin.Referral.ReviewRewards.Logger;
using MelveVo.Plugin.Referral.ReviewRewards.Models.Admin;
using Microsoft.AspNetCore.Mvc;
using Nop.Core.Domain.Catalog;
using Nop.Core.Events;
using Nop.Services.Catalog;
using Nop.Services.Messages;
using Nop.Services.Security;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Nop.Web.Areas.Admin.Controllers;

namespace MelveVo.Plugin.Referral.ReviewRewards.Controllers.Admin
{
    public class ReviewRewardsAdminController : BaseAdminController
    {
        private readonly IProductReviewModelFactory _productReviewModelFactory;
        private readonly IProductService _productService;
        private readonly IPermissionService _permissionService;
        private readonly INotificationService _notificationService;
        private readonly IEventPublisher _eventPublisher;
        private readonly ReviewRewardsSettings _pluginSettings;
        /// <summary>
        /// Copied once from the plugin settings in the constructor, and both Debug and the logger
        /// use this copy, so a later settings change is not seen by this instance.
        /// </summary>
        private bool showDebugInfo;
        private readonly FNSLogger _zendatraLogger;

        public ReviewRewardsAdminController(IProductReviewModelFactory productReviewModelFactory, 
            IProductService productService,
            IPermissionService permissionService, 
            INotificationService notificationService,
            IEventPublisher eventPublisher,
            ReviewRewardsSettings pluginSettings)
        {
            _productReviewModelFactory = productReviewModelFactory;
            _productService = productService;
            _permissionService = permissionService;
            _notificationService = notificationService;
            _eventPublisher = eventPublisher;
            _pluginSettings = pluginSettings;
            showDebugInfo = _pluginSettings.showDebugInfo;
            _zendatraLogger = new FNSLogger(showDebugInfo);
        }

        /// <summary>
        /// Log message if debugging mode is turned on.
        /// </summary>
        /// <param name="message">Message that needs to be logged</param>
        private async Task Debug(string message)
        {
            if (showDebugInfo)
            {
                await _zendatraLogger.LogMessageAsync(message);
            }
        }

        /// <summary>
        /// Both notification helpers persist the message by default, so it still shows after a
        /// redirect to the next request.
        /// </summary>
        private void ErrorNotification(string message, bool persistForTheNextRequest = true)
        {
            _notificationService.ErrorNotification(message, persistForTheNextRequest);
        }

        private void SuccessNotification(string message, bool persistForTheNextRequest = true)
        {
            _notificationService.SuccessNotification(message, persistForTheNextRequest);

        }

        private string GetTemplateRoute(string viewName)
        {
            // For viewName "AdminTabStripContent" this gives "~/Plugins/" + PluginLog.SystemName +
            // "/Areas/Admin/Views/AdminTabStripContent.cshtml".
            return "~/Plugins/" + PluginLog.SystemName + "/Areas/Admin/Views/" + viewName + ".cshtml";
        }

        #region Methods
        [HttpPost]
        public async Task<IActionResult> ChangeReviewStatus(int productReviewId, bool isApproved)
        {
            if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageProductReviews))
                return AccessDeniedView();

            //try to get a product review with the specified id
            var productReview = await _productService.GetProductReviewByIdAsync(productReviewId);
            if (productReview == null)
                return Json(new { Result = false, Text = $"No product review found with the specified id = '{productReviewId}'" });


            // isApproved is the review's current state as the client sends it, so the stored state
            // becomes its inverse: passing true disapproves the review and passing false approves
            // it.
            var newStatus = !isApproved;

            // Nothing is saved or published when the review already has the new state, so a
            // repeated click changes nothing and still returns success.
            if (productReview.IsApproved != newStatus)
            {
                productReview.IsApproved = newStatus;

                await _productService.UpdateProductReviewAsync(productReview);
                // update product totals
                var product = await _productService.GetProductByIdAsync(productReview.ProductId);
                // Totals are recomputed only after the review is saved, so the product's review
                // totals include the change.
                await _productService.UpdateProductReviewTotalsAsync(product);
                // The same event type is published whether the review was just approved or
                // disapproved.
                await _eventPublisher.PublishAsync(new ProductReviewApprovedEvent(productReview));
            }
   
            return Json(new { Result = true, Text = "" });
        }

        [HttpPost]
        public async Task<IActionResult> DisapproveSelected(ICollection<int> selectedIds)
        {
            if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageProductReviews))
                return AccessDeniedView();

            // A null selection changes nothing and still returns success.
            if (selectedIds != null)
            {
                // Only reviews that are currently approved are kept, so reviews that are already
                // disapproved are not saved again and raise no event.
                var productReviews = (await _productService.GetProductReviewsByIdsAsync(selectedIds.ToArray())).Where(r => r.IsApproved);
                foreach (var productReview in productReviews)
                {
                    productReview.IsApproved = false;
                    await _productService.UpdateProductReviewAsync(productReview);

                    //update product totals
                    var product = await _productService.GetProductByIdAsync(productReview.ProductId);
                    // Totals are recomputed once per review, so several selected reviews of one
                    // product recompute that product's totals several times.
                    await _productService.UpdateProductReviewTotalsAsync(product);
                    await _eventPublisher.PublishAsync(new ProductReviewApprovedEvent(productReview));
                }
            }

            return Json(new { Result = true });
        }

        #endregion
        public async Task<IActionResult> AdminTabStripContent(string entitygroup = "", int entityid = 0)
        {
            if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageProductReviews))
                return AccessDeniedView();

            // Without an entity id there is nothing to show, so an empty response is returned
            // instead of a view.
            if (entityid == 0) return new EmptyResult();

            //prepare model
            var model = new TabContentSearchModel()
            {
                EntityGroup = entitygroup,
                EntityId = entityid,
                FormId = $"{entitygroup}-review-form"
            };
            // The factory fills in the rest of the search model, while the form id is set above.
            // For example, entitygroup "product" gives "product-review-form".
            model = await _productReviewModelFactory.PrepareTabContentSearchModelAsync(model);

            return View(GetTemplateRoute("AdminTabStripContent"), model);
        }

        [HttpPost]
        public async Task<IActionResult> AdminTabStripContentList(TabContentSearchModel searchModel)
        {
            if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageProductReviews))
                return await AccessDeniedDataTablesJson();

            //prepare model
            var model = await _productReviewModelFactory.PrepareProductReviewListModelAsync(searchModel);

            return Json(model);
        }
    }
}
