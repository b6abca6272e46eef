/*
 * Search parameters naming an entity by group and id, plus the id of a form element.
 */
using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Referral.ReviewRewards.Models.Admin
{
    public record TabContentSearchModel : BaseSearchModel
    {
        public string EntityGroup { get; set; }
        public int EntityId { get; set; }
        public string FormId { get; set; }
    }
}
