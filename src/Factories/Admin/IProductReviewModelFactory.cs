using System.Threading.Tasks;
using MelveVo.Plugin.Referral.ReviewRewards.Models.Admin;
using Nop.Web.Areas.Admin.Models.Catalog;

namespace MelveVo.Plugin.Referral.ReviewRewards.Factories.Admin;

/// <summary>
/// Prepares the reviews of one product or one customer for the admin edit pages
/// </summary>
public interface IProductReviewModelFactory
{
    Task<TabContentSearchModel> PrepareTabContentSearchModelAsync(TabContentSearchModel searchModel);

    Task<ProductReviewListModel> PrepareProductReviewListModelAsync(TabContentSearchModel searchModel);
}
