/*
 * Fills the admin grid of reviews on a product's or a customer's edit page. The search model gets
 * the grid page size. The list method then picks the filter from EntityGroup, fetches one page of
 * reviews and turns each into a row, looking up its store, product and customer one by one.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MelveVo.Plugin.Referral.ReviewRewards.Models.Admin;
using Nop.Services.Catalog;
using Nop.Services.Customers;
using Nop.Services.Stores;
using Nop.Web.Areas.Admin.Models.Catalog;

namespace MelveVo.Plugin.Referral.ReviewRewards.Factories.Admin;

public class ProductReviewModelFactory : IProductReviewModelFactory
{
    private readonly IProductService _productService;
    private readonly ICustomerService _customerService;
    private readonly IStoreService _storeService;

    public ProductReviewModelFactory(IProductService productService, ICustomerService customerService, IStoreService storeService)
    {
        _productService = productService;
        _customerService = customerService;
        _storeService = storeService;
    }

    public Task<TabContentSearchModel> PrepareTabContentSearchModelAsync(TabContentSearchModel searchModel)
    {
        searchModel.SetGridPageSize();
        return Task.FromResult(searchModel);
    }

    /// <summary>
    /// One page of the reviews of the product ("Products") or of the customer ("Customers")
    /// </summary>
    public async Task<ProductReviewListModel> PrepareProductReviewListModelAsync(TabContentSearchModel searchModel)
    {
        // Only the id that matches EntityGroup is passed on, and the other stays 0; e.g.
        // "Customers" with EntityId 2 gives customerId 2 and productId 0.
        var productId = searchModel.EntityGroup == "Products" ? searchModel.EntityId : 0;
        var customerId = searchModel.EntityGroup == "Customers" ? searchModel.EntityId : 0;
        var data = new List<ProductReviewModel>();
        var model = new ProductReviewListModel { Data = data, Draw = searchModel.Draw };
        // Any other group, or an EntityId of 0, returns a grid with no rows and does not query
        // reviews.
        if (productId == 0 && customerId == 0)
            return model;

        // The grid counts pages from 1 and the service from 0, so Page 1 asks for page index 0.
        var reviews = await _productService.GetAllProductReviewsAsync(customerId, productId, searchModel.Page - 1, searchModel.PageSize);
        foreach (var review in reviews)
        {
            // A store, product or customer that is not found leaves that row's name or e-mail null
            // rather than failing.
            data.Add(new ProductReviewModel
            {
                Id = review.Id,
                StoreName = (await _storeService.GetStoreByIdAsync(review.StoreId))?.Name,
                ProductId = review.ProductId,
                ProductName = (await _productService.GetProductByIdAsync(review.ProductId))?.Name,
                CustomerId = review.CustomerId,
                CustomerInfo = (await _customerService.GetCustomerByIdAsync(review.CustomerId))?.Email,
                Title = review.Title,
                ReviewText = review.ReviewText,
                Rating = review.Rating,
                IsApproved = review.IsApproved,
                CreatedOn = review.CreatedOnUtc
            });
        }
        // Both totals use TotalCount, which counts all matching reviews, not just the rows on this
        // page.
        model.RecordsTotal = model.RecordsFiltered = reviews.TotalCount;
        return model;
    }
}
