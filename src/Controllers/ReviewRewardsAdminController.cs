/*
 * Serves the review rewards plugin's admin pages: a product or vendor tab that lists product
 * reviews in a Kendo grid, plus actions that change a review's approval flag for one review or a
 * selection. Every action first checks the ManageProductReviews permission and stops with an
 * access-denied view or grid JSON when it fails. AdminTabStripContent renders the tab view, and
 * that view's grid then posts to AdminTabStripContentList, which pages reviews through
 * IProductService and maps each one with PrepareProductReviewModel. Approval changes save through
 * the product service, recompute the product's review totals and publish a
 * ProductReviewApprovedEvent.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Services.Catalog;
using Nop.Services.Events;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Services.Security;
using Nop.Web.Areas.Admin.Controllers;
using Nop.Web.Areas.Admin.Models.Catalog;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Kendoui;
using Nop.Web.Framework.Mvc.Filters;
using MelveVo.Plugin.Referral.ReviewRewards;
using MelveVo.Plugin.Referral.ReviewRewards.Models;
using MelveVo.Plugin.Referral.ReviewRewards.Logger;

namespace MelveVo.Plugin.Referral.ReviewRewards.Controllers
{
    public class ReviewRewardsAdminController : BaseAdminController
    {
        #region Declarations

        private readonly ReviewRewardsSettings settings;
        private readonly IProductService productService;
        private readonly IPermissionService permissionService;
        private readonly ILocalizationService localizationService;
        private readonly IEventPublisher eventPublisher;
        private readonly IDateTimeHelper dateTimeHelper;

        /// <summary>
        /// Copied from the plugin settings in the constructor, so it holds the value read when this
        /// controller instance was built.
        /// </summary>
        private bool _showDebugInfo = false;
        private readonly ZENDATRALogger _zendatraLogger;

        #endregion

        #region Ctor

        public ReviewRewardsAdminController(ReviewRewardsSettings pluginSettings,
            IProductService productService,
            IPermissionService permissionService,
            ILocalizationService localizationService,
            IEventPublisher eventPublisher,
            IDateTimeHelper dateTimeHelper)
        {
            this.settings = pluginSettings;
            this.productService = productService;
            this.permissionService = permissionService;
            this.localizationService = localizationService;
            this.eventPublisher = eventPublisher;
            this.dateTimeHelper = dateTimeHelper;

            _showDebugInfo = settings.showDebugInfo;
            _zendatraLogger = new ZENDATRALogger(_showDebugInfo);
        }

        #endregion

        #region Logger Methods

        /// <summary>
        /// Writes only when debug output is enabled, so callers can log without checking the flag
        /// themselves.
        /// </summary>
        private void LogDebugMessage(string message)
        {
            if (_showDebugInfo)
            {
                _zendatraLogger.LogMessage(message);
            }
        }

        #endregion

        #region Utilities

        /// <summary>
        /// Copies a review into the admin grid model; the id, store, product, customer, rating and
        /// date fields are always filled, and the rest depend on the two flags.
        /// </summary>
        protected virtual void PrepareProductReviewModel(ProductReviewModel model,
            ProductReview productReview, bool excludeProperties, bool formatReviewText)
        {
            if (model == null)
                throw new System.ArgumentNullException("model");

            if (productReview == null)
                throw new System.ArgumentNullException("productReview");

            model.Id = productReview.Id;
            model.StoreName = productReview.Store.Name;
            model.ProductId = productReview.ProductId;
            model.ProductName = productReview.Product.Name;
            model.CustomerId = productReview.CustomerId;
            var customer = productReview.Customer;
            // Registered customers are shown by email, and anyone else gets the localized guest
            // label.
            model.CustomerInfo = customer.IsRegistered() ? customer.Email : localizationService.GetResource("Admin.Customers.Guest");
            model.Rating = productReview.Rating;
            // Reviews store their creation time in UTC; this converts it to the current admin
            // user's time zone for display.
            model.CreatedOn = dateTimeHelper.ConvertToUserTime(productReview.CreatedOnUtc, System.DateTimeKind.Utc);
            // With excludeProperties true, Title, ReviewText and IsApproved keep whatever the
            // model already held.
            if (!excludeProperties)
            {
                model.Title = productReview.Title;
                
                // The grid passes true so the text is run through FormatText before display, while
                // false copies the stored text unchanged.
                if (formatReviewText)
                    model.ReviewText = Nop.Core.Html.HtmlHelper.FormatText(productReview.ReviewText, false, true, false, false, false, false);
                else
                    model.ReviewText = productReview.ReviewText;

                model.IsApproved = productReview.IsApproved;
            }
        }

        /// <summary>
        /// Builds a view path inside the plugin's own folder, e.g. "TabStripContentView.cshtml"
        /// becomes "~/Plugins/Referral.ReviewRewards/Views/Admin/TabStripContentView.cshtml".
        /// </summary>
        private string AdminViewPath(string viewName)
        {
            return "~/Plugins/Referral.ReviewRewards/Views/Admin/" + viewName;
        }

        #endregion

        #region Methods

        [HttpPost]
        public IActionResult ChangeReviewStatus(int productReviewId, bool IsApproved)
        {
            if (!permissionService.Authorize(StandardPermissionProvider.ManageProductReviews))
                return AccessDeniedView();

            var productReview = productService.GetProductReviewById(productReviewId);

            // A missing review is reported in the JSON body with success false instead of as an
            // HTTP error.
            if (productReview == null)
                return Json(new { success = false, Error = string.Format("Unable to find product review with ID {0}.", productReviewId) });

            // When the stored flag already equals the value this action would write, it reports
            // success without saving, recomputing totals or publishing an event.
            if (productReview.IsApproved == !IsApproved)
                return Json(new { success = true, Error = "" });

            productReview.IsApproved = !IsApproved;
            // Totals are recomputed after the flag changes so the product's review counts match
            // the new approval state.
            productService.UpdateProduct(productReview.Product);
            productService.UpdateProductReviewTotals(productReview.Product);

            eventPublisher.Publish(new ProductReviewApprovedEvent(productReview));

            return Json(new { success = true, Error = "" });
        }

        [HttpPost]
        public IActionResult DisapproveSelected(ICollection<int> selectedIds)
        {
            if (!permissionService.Authorize(StandardPermissionProvider.ManageProductReviews))
                return AccessDeniedView();

            // A null selection does nothing and still returns Result true.
            if (selectedIds != null)
            {
                // Only reviews that are currently approved are changed, so reviews that are
                // already disapproved are not saved or announced again, and ids that match no
                // review are skipped.
                foreach (var productReview in productService.GetProducReviewsByIds(selectedIds.ToArray()).Where(r => r.IsApproved))
                {
                    productReview.IsApproved = false;
                    productService.UpdateProduct(productReview.Product);
                    productService.UpdateProductReviewTotals(productReview.Product);
                    eventPublisher.Publish(new ProductReviewApprovedEvent(productReview));
                }
            }

            return Json(new { Result = true });
        }

        #endregion

        #region TabStrip Actions

        public IActionResult AdminTabStripContent(string entitygroup = "", int entityid = 0)
        {
            if (!permissionService.Authorize(StandardPermissionProvider.ManageProductReviews))
                return AccessDeniedView();

            // With no entity id there is nothing to list, so the tab renders as empty content.
            if (entityid == 0)
            {
                return new EmptyResult();
            }

            var model = new TabContentModel();
            {
                model.EntityGroup = entitygroup;
                model.EntityId = entityid;
                // The grid's form id is derived from the group, e.g. "Product" gives
                // "ProductReviewsRewardsGrid".
                model.FormId = entitygroup + "ReviewsRewardsGrid";
            }

            return View(AdminViewPath("TabStripContentView.cshtml"), model);
        }

        [AdminAntiForgery(false)]
        [HttpPost]
        public IActionResult AdminTabStripContentList(DataSourceRequest command, string entitygroup = "", int entityid = 0)
        {
            if (!permissionService.Authorize(StandardPermissionProvider.ManageProductReviews))
                return AccessDeniedKendoGridJson();

            if (_showDebugInfo)
                LogDebugMessage(string.Format("AdminTabStripContentList - Entity Group = {0} and Entity ID = {1}", entitygroup, entityid));

            var productId = 0; var vendorId = 0;

            // The group is matched without regard to case, and a group other than Product or
            // Vendor leaves both filters at 0.
            if (entitygroup.Equals("Product", System.StringComparison.InvariantCultureIgnoreCase))
                productId = entityid;

            if (entitygroup.Equals("Vendor", System.StringComparison.InvariantCultureIgnoreCase))
                vendorId = entityid;

            // Kendo pages are 1-based while the service takes a 0-based index, so page 3 of size
            // 10 is requested as index 2.
            var productReviews = productService.GetAllProductReviews(productId, null, null, null, null, 0, vendorId,
                0, false, command.Page - 1, command.PageSize);

            var gridModel = new DataSourceResult
            {
                Data = productReviews.Select(x =>
                {
                    var m = new ProductReviewModel();
                    PrepareProductReviewModel(m, x, false, true);

                    return m;
                }),
                Total = productReviews.TotalCount
            };

            return Json(gridModel);
        }

        #endregion

    }
}
