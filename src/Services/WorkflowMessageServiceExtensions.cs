/*
 * Queues a review-rewards email to the customer who wrote a product review. The single extension
 * method first resolves its collaborators from the engine container. It then looks up the message
 * template for the review's store and returns without doing anything if the template is missing or
 * inactive, or if the customer, product or store cannot be found. Otherwise it picks a sender
 * account and gathers store, customer, product, review and reward tokens. It fills the template
 * localized for the customer's language and inserts a low-priority queued email.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Messages;
using Nop.Core.Infrastructure;
using Nop.Core;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Customers;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Stores;

namespace MelveVo.Plugin.Referral.ReviewRewards.Services
{
    /// <summary>
    /// Represents extended workflow message service
    /// </summary>
    public static class WorkflowMessageServiceExtensions
    {
        #region Methods

        /// <summary>
        /// Sends product review notification message
        /// </summary>
        /// <param name="workflowMessageService">Workflow message service</param>
        /// <param name="productReview">Product review</param>
        /// <param name="messageTemplateSystemName">The message template system name</param>
        /// <returns>A task that represents the asynchronous operation</returns>
        public static async Task SendReviewRewardsNotificationsAsync(this IWorkflowMessageService workflowMessageService, ProductReview productReview, string messageTemplateSystemName)
        {
            // Services are resolved per call from the engine container because a static extension
            // class has no constructor to inject them through.
            var tokenProvider = EngineContext.Current.Resolve<IMessageTokenProvider>();
            var messageTemplateService = EngineContext.Current.Resolve<IMessageTemplateService>();
            var emailAccountService = EngineContext.Current.Resolve<IEmailAccountService>();
            var emailAccountSettings = EngineContext.Current.Resolve<EmailAccountSettings>();
            var tokenizer = EngineContext.Current.Resolve<ITokenizer>();
            var queuedEmailService = EngineContext.Current.Resolve<IQueuedEmailService>();
            var genericAttributeService = EngineContext.Current.Resolve<IGenericAttributeService>();
            var localizationService = EngineContext.Current.Resolve<ILocalizationService>();
            var customerService = EngineContext.Current.Resolve<ICustomerService>();
            var productService = EngineContext.Current.Resolve<IProductService>();
            var storeService = EngineContext.Current.Resolve<IStoreService>();

            // Only the first template matching the name and store is used. An empty result gives
            // null, which the next check handles like an inactive template.
            var messageTemplates = await messageTemplateService.GetMessageTemplatesByNameAsync(messageTemplateSystemName, productReview.StoreId);
            var messageTemplate = messageTemplates.FirstOrDefault();

            // The property pattern fails both for null and for IsActive false, so either case
            // returns before any lookup or insert.
            if (messageTemplate is not { IsActive: true })
                return;

            var customer = await customerService.GetCustomerByIdAsync(productReview.CustomerId);
            var product = await productService.GetProductByIdAsync(productReview.ProductId);

            if (customer is null || product is null)
                return;

            // The customer's language for this store drives every localized template field below
            // and the product tokens.
            var languageId = await genericAttributeService.GetAttributeAsync<int>(customer,
                NopCustomerDefaults.LanguageIdAttribute, productReview.StoreId);

            var store = await storeService.GetStoreByIdAsync(productReview.StoreId);
            if (store == null)
                return;

            // The sender falls back in three steps: the template's localized account, then the
            // configured default account, then the first of all accounts. For example, if the
            // template names a deleted account and DefaultEmailAccountId is unset, the first
            // listed account sends the mail.
            var emailAccountId = await localizationService.GetLocalizedAsync(messageTemplate, mt => mt.EmailAccountId,
                languageId);
            var emailAccount = await emailAccountService.GetEmailAccountByIdAsync(emailAccountId);
            emailAccount ??= await emailAccountService.GetEmailAccountByIdAsync(emailAccountSettings.DefaultEmailAccountId);
            //email account may not exist. For example, when "DefaultEmailAccountId" setting is not set
            emailAccount ??= (await emailAccountService.GetAllEmailAccountsAsync()).FirstOrDefault();

            // All placeholders go into one list, so each Replace call below substitutes store,
            // customer, product, review and reward values in one pass.
            var tokens = new List<Token>();
            await tokenProvider.AddStoreTokensAsync(tokens, store, emailAccount);
            await tokenProvider.AddCustomerTokensAsync(tokens, customer);
            await tokenProvider.AddProductTokensAsync(tokens, product, languageId);
            await tokenProvider.AddProductReviewTokensAsync(tokens, productReview);
            await tokenProvider.AddReviewRewardsTokensAsync(tokens, productReview);

            // The recipient is always the review's author, addressed by email with their full
            // name.
            var (toEmail, toName) = (customer.Email, await customerService.GetCustomerFullNameAsync(customer));

            var bcc = await localizationService.GetLocalizedAsync(messageTemplate, mt => mt.BccEmailAddresses,
                languageId);
            var subject = await localizationService.GetLocalizedAsync(messageTemplate, mt => mt.Subject, languageId);
            var body = await localizationService.GetLocalizedAsync(messageTemplate, mt => mt.Body, languageId);

            // The third argument controls HTML encoding of token values. The subject is filled
            // without encoding, while the body, which is rendered as HTML, is filled with
            // encoding.
            subject = tokenizer.Replace(subject, tokens, false);
            var bodyReplaced = tokenizer.Replace(body, tokens, true);

            // Reply-to, CC and file attachments stay empty. Only the template's attached download
            // and its localized BCC list carry over, and the creation time is recorded in UTC.
            var email = new QueuedEmail
            {
                Priority = QueuedEmailPriority.Low,
                From = emailAccount.Email,
                FromName = emailAccount.DisplayName,
                To = toEmail,
                ToName = toName,
                ReplyTo = null,
                ReplyToName = null,
                CC = string.Empty,
                Bcc = bcc,
                Subject = subject,
                Body = bodyReplaced,
                AttachmentFilePath = null,
                AttachmentFileName = null,
                AttachedDownloadId = messageTemplate.AttachedDownloadId,
                CreatedOnUtc = DateTime.UtcNow,
                EmailAccountId = emailAccount.Id
            };

            // Inserting the queued row is the method's only write; no mail is sent within this
            // call.
            await queuedEmailService.InsertQueuedEmailAsync(email);
        }

        #endregion
    }
}
