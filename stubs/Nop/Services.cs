// Stand-in for nopCommerce's Nop.Services: small in-memory services, only the members that the plug-in and the stand-in host call.
using System.ComponentModel;
using System.Linq.Expressions;
using System.Net;
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Nop.Core;
using Nop.Core.Configuration;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Configuration;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Stores;
using Nop.Core.Infrastructure;
using Nop.Core.Plugins;
using Nop.Data;

namespace Nop.Services
{
    internal static class Expressions
    {
        public static string Name(LambdaExpression selector) => ((MemberExpression)selector.Body).Member.Name;

        public static string ToText(object value) =>
            value is List<string> list ? string.Join(",", list) : TypeDescriptor.GetConverter(value?.GetType() ?? typeof(string)).ConvertToInvariantString(value) ?? "";

        public static object FromText(string value, Type type) =>
            type == typeof(List<string>) ? value.Split(',', StringSplitOptions.RemoveEmptyEntries).ToList() : TypeDescriptor.GetConverter(type).ConvertFromInvariantString(value);
    }
}

namespace Nop.Services.Configuration
{
    public interface ISettingService
    {
        Task<T> LoadSettingAsync<T>(int storeId = 0) where T : ISettings, new();
        Task<ISettings> LoadSettingAsync(Type type, int storeId = 0);
        Task<Setting> GetSettingAsync(string key, int storeId = 0, bool loadSharedValueIfNotFound = false);
        string GetSettingKey<T, TProp>(T settings, Expression<Func<T, TProp>> keySelector) where T : ISettings, new();
        Task SaveSettingAsync<T>(T settings, int storeId = 0) where T : ISettings, new();
        Task SaveSettingAsync<T, TProp>(T settings, Expression<Func<T, TProp>> keySelector, int storeId = 0, bool clearCache = true) where T : ISettings, new();
        Task SaveSettingOverridablePerStoreAsync<T, TProp>(T settings, Expression<Func<T, TProp>> keySelector, bool overrideForStore, int storeId = 0, bool clearCache = true) where T : ISettings, new();
        Task<bool> SettingExistsAsync<T, TProp>(T settings, Expression<Func<T, TProp>> keySelector, int storeId = 0) where T : ISettings, new();
        Task DeleteSettingAsync<T>() where T : ISettings, new();
        Task ClearCacheAsync();
    }

    /// <summary>Settings are rows "class.property" per store; a store's row overrides the all-stores row (store 0).</summary>
    public class SettingService(Repository<Setting> rows) : ISettingService
    {
        private static string Key(Type type, string property) => (type.Name + "." + property).ToLowerInvariant();

        private Task Set(string key, object value, int storeId)
        {
            var row = rows.Table.FirstOrDefault(s => s.Name == key && s.StoreId == storeId) ?? rows.Insert(new Setting { Name = key, StoreId = storeId });
            row.Value = Expressions.ToText(value);
            return Task.CompletedTask;
        }

        public async Task<T> LoadSettingAsync<T>(int storeId = 0) where T : ISettings, new() => (T)await LoadSettingAsync(typeof(T), storeId);

        public async Task<ISettings> LoadSettingAsync(Type type, int storeId = 0)
        {
            var result = (ISettings)Activator.CreateInstance(type);
            foreach (var property in type.GetProperties().Where(p => p.CanWrite))
            {
                var row = await GetSettingAsync(Key(type, property.Name), storeId, true);
                if (row != null)
                    property.SetValue(result, Expressions.FromText(row.Value, property.PropertyType));
            }
            return result;
        }

        public Task<Setting> GetSettingAsync(string key, int storeId = 0, bool loadSharedValueIfNotFound = false)
        {
            var found = rows.Table.Where(s => s.Name == key.ToLowerInvariant()).ToList();
            return Task.FromResult(found.FirstOrDefault(s => s.StoreId == storeId) ??
                (loadSharedValueIfNotFound && storeId > 0 ? found.FirstOrDefault(s => s.StoreId == 0) : null));
        }

        public string GetSettingKey<T, TProp>(T settings, Expression<Func<T, TProp>> keySelector) where T : ISettings, new() => Key(typeof(T), Expressions.Name(keySelector));

        public async Task SaveSettingAsync<T>(T settings, int storeId = 0) where T : ISettings, new()
        {
            foreach (var property in typeof(T).GetProperties().Where(p => p.CanWrite))
                await Set(Key(typeof(T), property.Name), property.GetValue(settings), storeId);
        }

        /// <summary>
        /// The clearCache argument is ignored here, while nopCommerce's SaveSettingAsync clears the
        /// settings cache when it is true.
        /// </summary>
        public Task SaveSettingAsync<T, TProp>(T settings, Expression<Func<T, TProp>> keySelector, int storeId = 0, bool clearCache = true) where T : ISettings, new() =>
            Set(GetSettingKey(settings, keySelector), keySelector.Compile()(settings), storeId);

        public async Task SaveSettingOverridablePerStoreAsync<T, TProp>(T settings, Expression<Func<T, TProp>> keySelector, bool overrideForStore, int storeId = 0, bool clearCache = true) where T : ISettings, new()
        {
            if (overrideForStore || storeId == 0)
                await SaveSettingAsync(settings, keySelector, storeId, clearCache);
            else
            {
                var key = GetSettingKey(settings, keySelector);
                rows.Delete(s => s.Name == key && s.StoreId == storeId);
            }
        }

        public async Task<bool> SettingExistsAsync<T, TProp>(T settings, Expression<Func<T, TProp>> keySelector, int storeId = 0) where T : ISettings, new() =>
            await GetSettingAsync(GetSettingKey(settings, keySelector), storeId) != null;

        public Task DeleteSettingAsync<T>() where T : ISettings, new()
        {
            var keys = typeof(T).GetProperties().Select(p => Key(typeof(T), p.Name)).ToList();
            rows.Delete(s => keys.Contains(s.Name));
            return Task.CompletedTask;
        }

        /// <summary>
        /// Does nothing in this stub, unlike nopCommerce, where it empties the cached settings.
        /// </summary>
        public Task ClearCacheAsync() => Task.CompletedTask;
    }
}

namespace Nop.Services.Localization
{
    public interface ILanguageService { Task<IList<Language>> GetAllLanguagesAsync(bool showHidden = false, int storeId = 0); }

    public class LanguageService(Repository<Language> languages) : ILanguageService
    {
        /// <summary>
        /// Both arguments are ignored here, so every language comes back in display order;
        /// nopCommerce leaves out unpublished languages unless showHidden is true and, for a store
        /// id above zero, languages not mapped to that store.
        /// </summary>
        public Task<IList<Language>> GetAllLanguagesAsync(bool showHidden = false, int storeId = 0) =>
            Task.FromResult<IList<Language>>(languages.Table.OrderBy(l => l.DisplayOrder).ToList());
    }

    public interface ILocalizationService
    {
        Task<string> GetResourceAsync(string resourceKey);
        Task<string> GetResourceAsync(string resourceKey, int languageId, bool logIfNotFound = true, string defaultValue = "", bool returnEmptyIfNotFound = false);
        Task AddOrUpdateLocaleResourceAsync(IDictionary<string, string> resources, int? languageId = null);
        Task DeleteLocaleResourcesAsync(IList<string> resourceNames, int? languageId = null);
        Task<TProp> GetLocalizedAsync<TEntity, TProp>(TEntity entity, Expression<Func<TEntity, TProp>> keySelector, int? languageId = null, bool returnDefaultValue = true, bool ensureTwoPublishedLanguages = true) where TEntity : BaseEntity;
        Task SaveLocalizedValueAsync<TEntity, TProp>(TEntity entity, Expression<Func<TEntity, TProp>> keySelector, TProp localeValue, int languageId) where TEntity : BaseEntity;
        Task<string> GetLocalizedSettingAsync<TSettings>(TSettings settings, Expression<Func<TSettings, string>> keySelector, int languageId, int storeId, bool returnDefaultValue = true, bool ensureTwoPublishedLanguages = true) where TSettings : ISettings, new();
        Task SaveLocalizedSettingAsync<TSettings>(TSettings settings, Expression<Func<TSettings, string>> keySelector, int languageId, string value) where TSettings : ISettings, new();
    }

    /// <summary>Resources per language; localized values per entity property (a setting's localized values hang on its row).</summary>
    public class LocalizationService(Repository<LocaleStringResource> resources, Repository<LocalizedProperty> properties,
        ILanguageService languageService, IWorkContext workContext, Configuration.ISettingService settingService) : ILocalizationService
    {
        public async Task<string> GetResourceAsync(string resourceKey) => await GetResourceAsync(resourceKey, (await workContext.GetWorkingLanguageAsync()).Id);

        public Task<string> GetResourceAsync(string resourceKey, int languageId, bool logIfNotFound = true, string defaultValue = "", bool returnEmptyIfNotFound = false)
        {
            var value = resources.Table.FirstOrDefault(r => r.LanguageId == languageId && r.ResourceName.Equals(resourceKey, StringComparison.OrdinalIgnoreCase))?.ResourceValue;
            // Nothing is logged here whatever logIfNotFound says, unlike nopCommerce, which logs a
            // missing resource when it is true.
            return Task.FromResult(value ?? (!string.IsNullOrEmpty(defaultValue) ? defaultValue : returnEmptyIfNotFound ? "" : resourceKey));
        }

        public async Task AddOrUpdateLocaleResourceAsync(IDictionary<string, string> values, int? languageId = null)
        {
            foreach (var language in (await languageService.GetAllLanguagesAsync()).Where(l => languageId == null || l.Id == languageId))
            foreach (var (name, value) in values)
            {
                var row = resources.Table.FirstOrDefault(r => r.LanguageId == language.Id && r.ResourceName.Equals(name, StringComparison.OrdinalIgnoreCase))
                    ?? resources.Insert(new LocaleStringResource { LanguageId = language.Id, ResourceName = name });
                row.ResourceValue = value;
            }
        }

        public Task DeleteLocaleResourcesAsync(IList<string> resourceNames, int? languageId = null)
        {
            resources.Delete(r => (languageId == null || r.LanguageId == languageId) && resourceNames.Contains(r.ResourceName, StringComparer.OrdinalIgnoreCase));
            return Task.CompletedTask;
        }

        private LocalizedProperty Find(string group, int entityId, string key, int languageId) =>
            properties.Table.FirstOrDefault(p => p.LocaleKeyGroup == group && p.EntityId == entityId && p.LocaleKey == key && p.LanguageId == languageId);

        public async Task<TProp> GetLocalizedAsync<TEntity, TProp>(TEntity entity, Expression<Func<TEntity, TProp>> keySelector, int? languageId = null, bool returnDefaultValue = true, bool ensureTwoPublishedLanguages = true) where TEntity : BaseEntity
        {
            // ensureTwoPublishedLanguages is ignored in this stub; nopCommerce looks up the
            // localized value only when at least two published languages exist, and otherwise
            // falls back to the default.
            var value = Find(typeof(TEntity).Name, entity.Id, Expressions.Name(keySelector), languageId ?? (await workContext.GetWorkingLanguageAsync()).Id)?.LocaleValue;
            if (!string.IsNullOrEmpty(value))
                return (TProp)Expressions.FromText(value, typeof(TProp));
            return returnDefaultValue ? keySelector.Compile()(entity) : default;
        }

        public Task SaveLocalizedValueAsync<TEntity, TProp>(TEntity entity, Expression<Func<TEntity, TProp>> keySelector, TProp localeValue, int languageId) where TEntity : BaseEntity
        {
            var (group, key) = (typeof(TEntity).Name, Expressions.Name(keySelector));
            // An empty value is stored like any other here, while nopCommerce deletes the
            // localized property when the new value is empty and inserts none.
            var row = Find(group, entity.Id, key, languageId) ?? properties.Insert(new LocalizedProperty { LocaleKeyGroup = group, EntityId = entity.Id, LocaleKey = key, LanguageId = languageId });
            row.LocaleValue = Expressions.ToText(localeValue);
            return Task.CompletedTask;
        }

        public async Task<string> GetLocalizedSettingAsync<TSettings>(TSettings settings, Expression<Func<TSettings, string>> keySelector, int languageId, int storeId, bool returnDefaultValue = true, bool ensureTwoPublishedLanguages = true) where TSettings : ISettings, new()
        {
            var setting = await settingService.GetSettingAsync(settingService.GetSettingKey(settings, keySelector), storeId, true);
            return setting == null ? null : await GetLocalizedAsync(setting, s => s.Value, languageId, returnDefaultValue, ensureTwoPublishedLanguages);
        }

        public async Task SaveLocalizedSettingAsync<TSettings>(TSettings settings, Expression<Func<TSettings, string>> keySelector, int languageId, string value) where TSettings : ISettings, new()
        {
            var setting = await settingService.GetSettingAsync(settingService.GetSettingKey(settings, keySelector));
            if (setting != null)
                await SaveLocalizedValueAsync(setting, s => s.Value, value, languageId);
        }
    }
}

namespace Nop.Services.Stores
{
    public interface IStoreService { Task<Store> GetStoreByIdAsync(int storeId); Task<IList<Store>> GetAllStoresAsync(); }

    public class StoreService(Repository<Store> stores) : IStoreService
    {
        public Task<Store> GetStoreByIdAsync(int storeId) => Task.FromResult(stores.GetById(storeId));
        /// <summary>
        /// Stores come back in the table's order here, while nopCommerce sorts them by display
        /// order, then by id.
        /// </summary>
        public Task<IList<Store>> GetAllStoresAsync() => Task.FromResult(stores.Table);
    }
}

namespace Nop.Services.Common
{
    public interface IMiscPlugin : Plugins.IPlugin { }

    public interface IGenericAttributeService
    {
        Task<TProp> GetAttributeAsync<TProp>(BaseEntity entity, string key, int storeId = 0, TProp defaultValue = default);
        Task SaveAttributeAsync<TProp>(BaseEntity entity, string key, TProp value, int storeId = 0);
    }

    public class GenericAttributeService(Repository<GenericAttribute> attributes) : IGenericAttributeService
    {
        private GenericAttribute Find(BaseEntity entity, string key, int storeId) =>
            attributes.Table.FirstOrDefault(a => a.KeyGroup == entity.GetType().Name && a.EntityId == entity.Id && a.Key == key && a.StoreId == storeId);

        public Task<TProp> GetAttributeAsync<TProp>(BaseEntity entity, string key, int storeId = 0, TProp defaultValue = default)
        {
            var row = Find(entity, key, storeId);
            return Task.FromResult(row == null ? defaultValue : (TProp)Expressions.FromText(row.Value, typeof(TProp)));
        }

        public Task SaveAttributeAsync<TProp>(BaseEntity entity, string key, TProp value, int storeId = 0)
        {
            // An empty value is saved as a row here, while nopCommerce deletes an existing
            // attribute when the value is empty and inserts nothing.
            var row = Find(entity, key, storeId) ?? attributes.Insert(new GenericAttribute { KeyGroup = entity.GetType().Name, EntityId = entity.Id, Key = key, StoreId = storeId });
            row.Value = Expressions.ToText(value);
            return Task.CompletedTask;
        }
    }
}

namespace Nop.Services.Customers
{
    public interface ICustomerService
    {
        Task<Customer> GetCustomerByIdAsync(int customerId);
        Task<bool> IsRegisteredAsync(Customer customer);
        Task<string> GetCustomerFullNameAsync(Customer customer);
    }

    public class CustomerService(Repository<Customer> customers) : ICustomerService
    {
        public Task<Customer> GetCustomerByIdAsync(int customerId) => Task.FromResult(customers.GetById(customerId));
        public Task<bool> IsRegisteredAsync(Customer customer) => Task.FromResult(customer.RoleSystemNames.Contains(NopCustomerDefaults.RegisteredRoleName));
        public Task<string> GetCustomerFullNameAsync(Customer customer) => Task.FromResult($"{customer.FirstName} {customer.LastName}".Trim());
    }
}

namespace Nop.Services.Catalog
{
    public interface IProductService
    {
        Task<Product> GetProductByIdAsync(int productId);
        Task<ProductReview> GetProductReviewByIdAsync(int productReviewId);
        Task<IList<ProductReview>> GetProductReviewsByIdsAsync(int[] productReviewIds);
        Task<IPagedList<ProductReview>> GetAllProductReviewsAsync(int customerId = 0, int productId = 0, int pageIndex = 0, int pageSize = int.MaxValue);
        Task UpdateProductReviewAsync(ProductReview productReview);
        Task UpdateProductReviewTotalsAsync(Product product);
    }

    public class ProductService(Repository<Product> products, Repository<ProductReview> reviews) : IProductService
    {
        public Task<Product> GetProductByIdAsync(int productId) => Task.FromResult(products.GetById(productId));
        public Task<ProductReview> GetProductReviewByIdAsync(int productReviewId) => Task.FromResult(reviews.GetById(productReviewId));

        public Task<IList<ProductReview>> GetProductReviewsByIdsAsync(int[] productReviewIds) =>
            Task.FromResult<IList<ProductReview>>(reviews.Table.Where(r => productReviewIds.Contains(r.Id)).ToList());

        public Task<IPagedList<ProductReview>> GetAllProductReviewsAsync(int customerId = 0, int productId = 0, int pageIndex = 0, int pageSize = int.MaxValue) =>
            Task.FromResult<IPagedList<ProductReview>>(new PagedList<ProductReview>(reviews.Table
                .Where(r => (customerId == 0 || r.CustomerId == customerId) && (productId == 0 || r.ProductId == productId))
                .OrderByDescending(r => r.CreatedOnUtc).ToList(), pageIndex, pageSize));

        /// <summary>
        /// An empty body in this stub, while nopCommerce writes the review to the database.
        /// </summary>
        public Task UpdateProductReviewAsync(ProductReview productReview) => Task.CompletedTask;

        public Task UpdateProductReviewTotalsAsync(Product product)
        {
            var own = reviews.Table.Where(r => r.ProductId == product.Id).ToList();
            product.ApprovedRatingSum = own.Where(r => r.IsApproved).Sum(r => r.Rating);
            product.ApprovedTotalReviews = own.Count(r => r.IsApproved);
            product.NotApprovedRatingSum = own.Where(r => !r.IsApproved).Sum(r => r.Rating);
            product.NotApprovedTotalReviews = own.Count(r => !r.IsApproved);
            // The totals are only set on the object here, while nopCommerce also saves the updated
            // product.
            return Task.CompletedTask;
        }
    }
}

namespace Nop.Services.Orders
{
    public interface IRewardPointService
    {
        Task AddRewardPointsHistoryEntryAsync(Customer customer, int points, int storeId, string message = "", DateTime? endDate = null);
        Task<IList<RewardPointsHistory>> GetRewardPointsHistoryAsync(int customerId);
    }

    /// <summary>Each entry carries the customer's balance in its store after it.</summary>
    public class RewardPointService(Repository<RewardPointsHistory> history) : IRewardPointService
    {
        public Task AddRewardPointsHistoryEntryAsync(Customer customer, int points, int storeId, string message = "", DateTime? endDate = null)
        {
            var balance = history.Table.Where(h => h.CustomerId == customer.Id && h.StoreId == storeId).LastOrDefault()?.PointsBalance ?? 0;
            history.Insert(new RewardPointsHistory
            {
                CustomerId = customer.Id, StoreId = storeId, Points = points, PointsBalance = balance + points,
                Message = message, CreatedOnUtc = DateTime.UtcNow, EndDateUtc = endDate
            });
            return Task.CompletedTask;
        }

        public Task<IList<RewardPointsHistory>> GetRewardPointsHistoryAsync(int customerId) =>
            Task.FromResult<IList<RewardPointsHistory>>(history.Table.Where(h => h.CustomerId == customerId).ToList());
    }
}

namespace Nop.Services.Payments
{
    internal class Marker { }
}

namespace Nop.Services.Shipping
{
    internal class Marker { }
}

namespace Nop.Services.Events
{
    public interface IConsumer<T> { Task HandleEventAsync(T eventMessage); }
}

namespace Nop.Services.Logging
{
    public interface ILogger { Task ErrorAsync(string message, Exception exception = null); }

    public class DefaultLogger(ILogger<DefaultLogger> logger) : ILogger
    {
        public Task ErrorAsync(string message, Exception exception = null)
        {
            // Writes to the Microsoft.Extensions.Logging logger, while nopCommerce's default
            // logger stores a log entry in its database.
            logger.LogError(exception, "{Message}", message);
            return Task.CompletedTask;
        }
    }
}

namespace Nop.Services.Security
{
    public static class StandardPermissionProvider
    {
        public const string AccessAdminPanel = "AccessAdminPanel";
        public const string ManageSettings = "ManageSettings";
        public const string ManageProductReviews = "ManageProductReviews";
    }

    public interface IPermissionService { Task<bool> AuthorizeAsync(string permission); }

    /// <summary>Every permission is granted to the administrators' role and to no other.</summary>
    public class PermissionService(IWorkContext workContext) : IPermissionService
    {
        public async Task<bool> AuthorizeAsync(string permission) =>
            (await workContext.GetCurrentCustomerAsync()).RoleSystemNames.Contains(NopCustomerDefaults.AdministratorsRoleName);
    }
}

namespace Nop.Services.Messages
{
    public class Token(string key, object value, bool neverHtmlEncoded = false)
    {
        public string Key { get; } = key;
        public object Value { get; } = value;
        public bool NeverHtmlEncoded { get; } = neverHtmlEncoded;
    }

    public interface ITokenizer { string Replace(string template, IEnumerable<Token> tokens, bool htmlEncode); }

    public class Tokenizer : ITokenizer
    {
        /// <summary>
        /// Only plain %Key% replacement, always case-insensitive, is done here; nopCommerce's
        /// tokenizer also evaluates %if ... endif% conditional blocks and takes case sensitivity
        /// from a message-templates setting.
        /// </summary>
        public string Replace(string template, IEnumerable<Token> tokens, bool htmlEncode)
        {
            foreach (var token in tokens)
            {
                var value = token.Value?.ToString() ?? "";
                template = template.Replace($"%{token.Key}%", htmlEncode && !token.NeverHtmlEncoded ? WebUtility.HtmlEncode(value) : value, StringComparison.OrdinalIgnoreCase);
            }
            return template;
        }
    }

    public interface IMessageTokenProvider
    {
        Task AddStoreTokensAsync(IList<Token> tokens, Store store, EmailAccount emailAccount);
        Task AddCustomerTokensAsync(IList<Token> tokens, Customer customer);
        Task AddProductTokensAsync(IList<Token> tokens, Product product, int languageId);
        Task AddProductReviewTokensAsync(IList<Token> tokens, ProductReview productReview);
    }

    public class MessageTokenProvider(Localization.ILocalizationService localizationService, Customers.ICustomerService customerService,
        Catalog.IProductService productService) : IMessageTokenProvider
    {
        public Task AddStoreTokensAsync(IList<Token> tokens, Store store, EmailAccount emailAccount)
        {
            // Only three store tokens are added here, while nopCommerce's provider adds more, such
            // as the company's name, address and phone number.
            tokens.Add(new Token("Store.Name", store.Name));
            tokens.Add(new Token("Store.URL", store.Url, true));
            tokens.Add(new Token("Store.Email", emailAccount.Email));
            return Task.CompletedTask;
        }

        public async Task AddCustomerTokensAsync(IList<Token> tokens, Customer customer)
        {
            tokens.Add(new Token("Customer.Email", customer.Email));
            tokens.Add(new Token("Customer.FullName", await customerService.GetCustomerFullNameAsync(customer)));
        }

        public async Task AddProductTokensAsync(IList<Token> tokens, Product product, int languageId)
        {
            tokens.Add(new Token("Product.ID", product.Id));
            tokens.Add(new Token("Product.Name", await localizationService.GetLocalizedAsync(product, p => p.Name, languageId)));
        }

        public async Task AddProductReviewTokensAsync(IList<Token> tokens, ProductReview productReview)
        {
            tokens.Add(new Token("ProductReview.ProductName", (await productService.GetProductByIdAsync(productReview.ProductId))?.Name));
            tokens.Add(new Token("ProductReview.Title", productReview.Title));
            tokens.Add(new Token("ProductReview.IsApproved", productReview.IsApproved));
            tokens.Add(new Token("ProductReview.ReviewText", productReview.ReviewText));
        }
    }

    public interface IMessageTemplateService
    {
        Task<IList<MessageTemplate>> GetMessageTemplatesByNameAsync(string messageTemplateName, int? storeId = null);
        Task<MessageTemplate> GetMessageTemplateByIdAsync(int messageTemplateId);
        Task InsertMessageTemplateAsync(MessageTemplate messageTemplate);
        Task DeleteMessageTemplateAsync(MessageTemplate messageTemplate);
    }

    public interface IEmailAccountService { Task<EmailAccount> GetEmailAccountByIdAsync(int emailAccountId); Task<IList<EmailAccount>> GetAllEmailAccountsAsync(); }

    public interface IQueuedEmailService { Task InsertQueuedEmailAsync(QueuedEmail queuedEmail); Task<IList<QueuedEmail>> GetAllQueuedEmailsAsync(); }

    /// <summary>Message templates, e-mail accounts and the e-mail queue (nothing is sent).</summary>
    public class MessageService(Repository<MessageTemplate> templates, Repository<EmailAccount> accounts, Repository<QueuedEmail> queue)
        : IMessageTemplateService, IEmailAccountService, IQueuedEmailService
    {
        /// <summary>
        /// storeId is ignored here, so every template with the name comes back, while nopCommerce
        /// keeps only the templates mapped to the given store.
        /// </summary>
        public Task<IList<MessageTemplate>> GetMessageTemplatesByNameAsync(string messageTemplateName, int? storeId = null) =>
            Task.FromResult<IList<MessageTemplate>>(templates.Table.Where(t => t.Name == messageTemplateName).ToList());

        public Task<MessageTemplate> GetMessageTemplateByIdAsync(int messageTemplateId) => Task.FromResult(templates.GetById(messageTemplateId));

        public Task InsertMessageTemplateAsync(MessageTemplate messageTemplate) => Task.FromResult(templates.Insert(messageTemplate));

        public Task DeleteMessageTemplateAsync(MessageTemplate messageTemplate)
        {
            templates.Delete(t => t.Id == messageTemplate.Id);
            return Task.CompletedTask;
        }

        public Task<EmailAccount> GetEmailAccountByIdAsync(int emailAccountId) => Task.FromResult(accounts.GetById(emailAccountId));
        public Task<IList<EmailAccount>> GetAllEmailAccountsAsync() => Task.FromResult(accounts.Table);
        public Task InsertQueuedEmailAsync(QueuedEmail queuedEmail) => Task.FromResult(queue.Insert(queuedEmail));
        public Task<IList<QueuedEmail>> GetAllQueuedEmailsAsync() => Task.FromResult(queue.Table);
    }

    public interface IWorkflowMessageService { }

    /// <summary>
    /// Has no members in this stub, unlike nopCommerce's, which builds and queues the workflow
    /// e-mails.
    /// </summary>
    public class WorkflowMessageService : IWorkflowMessageService { }

    public enum NotifyType { Success, Error }

    public interface INotificationService
    {
        void SuccessNotification(string message, bool encode = true);
        void ErrorNotification(string message, bool encode = true);
        IList<(NotifyType Type, string Message)> Messages { get; }
    }

    /// <summary>Collects the request's messages; the admin layout shows them.</summary>
    public class NotificationService : INotificationService
    {
        public IList<(NotifyType Type, string Message)> Messages { get; } = new List<(NotifyType, string)>();
        /// <summary>
        /// The encode flag is dropped here, while nopCommerce keeps it with the message so the page
        /// HTML-encodes the text when it is true.
        /// </summary>
        public void SuccessNotification(string message, bool encode = true) => Messages.Add((NotifyType.Success, message));
        public void ErrorNotification(string message, bool encode = true) => Messages.Add((NotifyType.Error, message));
    }
}

namespace Nop.Services.Plugins
{
    public interface IPlugin
    {
        PluginDescriptor PluginDescriptor { get; set; }
        string GetConfigurationPageUrl();
        Task InstallAsync();
        Task UninstallAsync();
        Task UpdateAsync(string currentVersion, string targetVersion);
    }

    public abstract class BasePlugin : IPlugin
    {
        public PluginDescriptor PluginDescriptor { get; set; }
        public virtual string GetConfigurationPageUrl() => null;
        public virtual Task InstallAsync() => Task.CompletedTask;
        public virtual Task UninstallAsync() => Task.CompletedTask;
        public virtual Task UpdateAsync(string currentVersion, string targetVersion) => Task.CompletedTask;
    }

    /// <summary>Read from a plug-in's plugin.json.</summary>
    public class PluginDescriptor
    {
        public string FriendlyName { get; set; }
        public string SystemName { get; set; }
        public string Version { get; set; }
        [System.Text.Json.Serialization.JsonPropertyName("FileName")] public string AssemblyFileName { get; set; }
        public Type PluginType { get; set; }
        public bool Installed { get; set; }
    }

    /// <summary>The host's plug-ins: found from their plugin.json files, installed and uninstalled through their own code.
    /// The shop does both across a restart; here the static cache is emptied instead.</summary>
    public class PluginService(IServiceProvider services, IList<PluginDescriptor> descriptors) : IPluginFinder
    {
        public IList<PluginDescriptor> Descriptors => descriptors;

        public static IList<PluginDescriptor> LoadDescriptors(string pluginsPath)
        {
            var result = new List<PluginDescriptor>();
            foreach (var file in Directory.GetFiles(pluginsPath, "plugin.json", SearchOption.AllDirectories))
            {
                var descriptor = JsonSerializer.Deserialize<PluginDescriptor>(File.ReadAllText(file));
                var assembly = System.Reflection.Assembly.Load(Path.GetFileNameWithoutExtension(descriptor.AssemblyFileName));
                descriptor.PluginType = assembly.GetTypes().First(t => typeof(IPlugin).IsAssignableFrom(t) && !t.IsAbstract);
                result.Add(descriptor);
            }
            return result;
        }

        public IPlugin GetPlugin(PluginDescriptor descriptor)
        {
            var plugin = (IPlugin)services.GetRequiredService(descriptor.PluginType);
            plugin.PluginDescriptor = descriptor;
            return plugin;
        }

        public IEnumerable<T> GetInstalledPlugins<T>() => Descriptors.Where(d => d.Installed).Select(GetPlugin).OfType<T>();

        public PluginDescriptor GetPluginDescriptorBySystemName(string systemName, LoadPluginsMode loadMode = LoadPluginsMode.InstalledOnly) =>
            Descriptors.FirstOrDefault(d => d.SystemName == systemName && (d.Installed || loadMode == LoadPluginsMode.All));

        public async Task InstallAsync(PluginDescriptor descriptor)
        {
            await GetPlugin(descriptor).InstallAsync();
            descriptor.Installed = true;
            await services.GetRequiredService<Nop.Core.Caching.IStaticCacheManager>().ClearAsync();
        }

        public async Task UninstallAsync(PluginDescriptor descriptor)
        {
            await GetPlugin(descriptor).UninstallAsync();
            descriptor.Installed = false;
            await services.GetRequiredService<Nop.Core.Caching.IStaticCacheManager>().ClearAsync();
        }
    }
}
