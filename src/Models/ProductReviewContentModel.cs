/*
 * Carries a product review's id, its approval state, and the button caption and confirmation text
 * shown for it.
 */
using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Referral.ReviewRewards.Models
{
    public record ProductReviewContentModel : BaseNopModel
    {
        public int ProductReviewId { get; set; }
        public string ConfirmationMessage { get; set; }
        public string ButtonCaption { get; set; }
        public bool IsApproved { get; set; }
    }
}
