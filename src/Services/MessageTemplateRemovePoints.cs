/*
 * Supplies the system name, subject and body for the points-removed message template, sent when a
 * reviewed product has been removed; both texts begin with the %Store.Name% token.
 */
namespace MelveVo.Plugin.Referral.ReviewRewards.Services;

public static class MessageTemplateRemovePoints
{
    public static string SystemName => "FN.Referral.ReviewRewards.RemovePoints";

    public static string Subject => "%Store.Name% Points removed notification (The reviewed product has been removed).";

    public static string Body => "%Store.Name% Points removed notification (The reviewed product has been removed) (The reviewed product has been removed).";
}
