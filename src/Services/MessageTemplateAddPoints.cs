/*
 * Supplies the system name, subject and body for the add-points message template; subject and body
 * are the same text and begin with the %Store.Name% token.
 */
namespace MelveVo.Plugin.Referral.ReviewRewards.Services;

public static class MessageTemplateAddPoints
{
    public static string SystemName => "FN.Referral.ReviewRewards.AddPoints";

    public static string Subject => "%Store.Name%. Add points message about FoxNet Soft   ReviewPointRewards.";

    public static string Body => "%Store.Name%. Add points message about FoxNet Soft   ReviewPointRewards.";
}
