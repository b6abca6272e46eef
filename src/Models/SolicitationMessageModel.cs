/*
 * View model that carries a single solicitation message text.
 */
using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Referral.ReviewRewards.Models;

public record SolicitationMessageModel : BaseNopModel
{
    public string SolicitationMessage { get; set; }
}
