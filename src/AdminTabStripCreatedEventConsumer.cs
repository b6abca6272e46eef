/*
 * Adds a review-rewards button to the admin product and customer edit pages by handling the tab
 * strip created event. It first checks that the event, its HTML helper and the tab strip name are
 * usable and that the plugin descriptor is installed, then reads the Id from the page's view
 * model. It builds a script that replaces the card footer buttons with one button. Clicking that
 * button fetches HTML from the AdminTabStripContent admin action and inserts it after the footer's
 * form. The script goes out through BlocksToRender, so nothing is written when any check fails.
 */
using MelveVo.Plugin.Referral.ReviewRewards.Logger;
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Core.Infrastructure;
using Nop.Core.Plugins;
using Nop.Services.Events;
using Nop.Services.Localization;
using Nop.Services.Plugins;
using Nop.Web.Areas.Admin.Models.Catalog;
using Nop.Web.Areas.Admin.Models.Customers;
using Nop.Web.Framework.Events;
using System;
using System.Text;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Referral.ReviewRewards
{
    public class AdminTabStripCreatedEventConsumer : IConsumer<AdminTabStripCreated>
    {
        public async Task HandleEventAsync(AdminTabStripCreated eventMessage)
        {
            if (eventMessage == null)
                return;

            var helper = eventMessage.Helper;
            if (helper == null)
                return;

            if (string.IsNullOrWhiteSpace(eventMessage.TabStripName))
                return;

            // Comparison is ordinal and case-sensitive, so only these two exact tab strip names
            // pass.
            if (!eventMessage.TabStripName.Equals("product-edit") && !eventMessage.TabStripName.Equals("customer-edit"))
                return;

            var entityName = eventMessage.TabStripName;
            var pluginFinder = EngineContext.Current.Resolve<IPluginFinder>();
            var melvevoReferralReviewRewardsPlugin = pluginFinder.GetPluginDescriptorBySystemName(PluginLog.SystemName, LoadPluginsMode.InstalledOnly);
            // Returns when the descriptor is not found among installed plugins or is not flagged
            // installed.
            if (melvevoReferralReviewRewardsPlugin == null || !melvevoReferralReviewRewardsPlugin.Installed)
                return;

            // Both stay at their defaults when the view model is not the expected type, which the
            // zero check below catches.
            var entityGroup = "";
            int entityId = 0;

            if (entityName.Equals("product-edit"))
            {
                var viewDataModel = eventMessage.Helper.ViewData.Model as ProductModel;
                if (viewDataModel != null)
                {
                    entityGroup = "Products";
                    entityId = viewDataModel.Id;
                }
            }

            if (entityName.Equals("customer-edit"))
            {
                var viewDataModel = eventMessage.Helper.ViewData.Model as CustomerModel;
                if (viewDataModel != null)
                {
                    entityGroup = "Customers";
                    entityId = viewDataModel.Id;
                }
            }

            // An id of zero means no matching model was found or the entity has no stored id, so
            // no button is added.
            if (entityId == 0)
                return;

            var localizationService = EngineContext.Current.Resolve<ILocalizationService>();

            var confBtnText = await localizationService.GetResourceAsync("MelveVo.Plugin.Referral.ReviewRewards.Conf.Button.Text");
            // Braces are doubled to escape string.Format, and quotes are written as &quot; because
            // the text sits inside an onclick attribute; for product 42 it yields
            // {&quot;EntityId&quot;: 42, &quot;EntityGroup&quot; : &quot;Products&quot;}, which
            // the browser reads as an object literal.
            var entity = string.Format("{{&quot;EntityId&quot;: {1}, &quot;EntityGroup&quot; : &quot;{0}&quot;}}", entityGroup, entityId);
            // Element id of the inserted content, passed to both script functions so that clearing
            // removes exactly what sending added.
            var formId = "melvevo-Plugin-Referral-ReviewRewards";

            var sendBtnActCode = string.Format("sendReviewRewardBtnAction(&quot;{0}&quot;, {1})", formId, entity);
            var clearBtnActCode = string.Format("clearReviewRewardBtnAction(&quot;{0}&quot;)", formId);

            StringBuilder btnSectionBuilder = new StringBuilder();

            btnSectionBuilder.AppendLine($@"<script type=""text/javascript"">");

            btnSectionBuilder.AppendLine(@"function sendReviewRewardBtnAction(formId, entity) {");
            // Removing any earlier block first keeps repeated clicks from stacking copies of the
            // content.
            btnSectionBuilder.AppendLine(@"    clearReviewRewardBtnAction(formId);");
            btnSectionBuilder.AppendLine(@"    $.get('/Admin/ReviewRewardsAdmin/AdminTabStripContent', { entitygroup: entity.EntityGroup, entityid: entity.EntityId }, function (html) {");
            // The new div is inserted as a sibling after the form holding the footer, not inside
            // it.
            btnSectionBuilder.AppendLine(@"        $('<div></div>').attr('id', formId).html(html).insertAfter($('div .card-footer').closest('form'));");
            btnSectionBuilder.AppendLine(@"    });");
            btnSectionBuilder.AppendLine(@"}");
            btnSectionBuilder.AppendLine(@"function clearReviewRewardBtnAction(formId) { $('#' + formId).remove(); }");
            btnSectionBuilder.AppendLine($@"$(document).ready(function (){{");
            btnSectionBuilder.AppendLine(@"    var buttonsArea = $(""div .card-footer"");");
            btnSectionBuilder.AppendLine($@"    var sendBtnHtml = '<button type=""button"" id=""btn_sendMelveVoReviewReward"" name=""btn_sendMelveVoReviewReward"" class=""btn btn-primary"" onclick=""{sendBtnActCode}""><i class=""far fa-check-square""></i>  {confBtnText}</button>';");

            btnSectionBuilder.AppendLine($@"    var clBtnHtml = '';");

            btnSectionBuilder.AppendLine($@"    var footerButtons = sendBtnHtml + clBtnHtml; ");
            // html() replaces whatever buttons the footer already had with the new button.
            btnSectionBuilder.AppendLine($@"    buttonsArea.html(footerButtons); ");
            btnSectionBuilder.AppendLine(@"});");

            btnSectionBuilder.AppendLine(@"</script> ");


            eventMessage.BlocksToRender.Add(new HtmlString(btnSectionBuilder.ToString()));
        }
    }
}
