// Stand-in for nopCommerce's Nop.Core: only the members that the plug-in and the stand-in host call.
using System.Collections.Concurrent;
using AutoMapper;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Stores;
using Nop.Core;
using Nop.Data;

namespace Nop.Core
{
    public abstract class BaseEntity { public int Id { get; set; } }

    public interface IStoreContext { Task<Store> GetCurrentStoreAsync(); Task<int> GetActiveStoreScopeConfigurationAsync(); }

    public interface IWorkContext { Task<Language> GetWorkingLanguageAsync(); Task<Customer> GetCurrentCustomerAsync(); }

    public interface IWebHelper { string GetStoreLocation(); }

    public interface IPagedList<T> : IList<T> { int TotalCount { get; } }

    public class PagedList<T> : List<T>, IPagedList<T>
    {
        public PagedList(IList<T> all, int pageIndex, int pageSize)
        {
            TotalCount = all.Count;
            AddRange(all.Skip(pageIndex * pageSize).Take(pageSize));
        }
        public int TotalCount { get; }
    }

    /// <summary>The store follows the request's host name; the admin's store scope and the shopper's language and customer are cookies.</summary>
    public class WebContext(IHttpContextAccessor accessor, Repository<Store> stores, Repository<Language> languages, Repository<Customer> customers)
        : IStoreContext, IWorkContext, IWebHelper
    {
        public const string StoreScopeCookie = "Nop.storescope", LanguageCookie = "Nop.language", CustomerCookie = "Nop.customer";

        private int Cookie(string name) => int.TryParse(accessor.HttpContext?.Request.Cookies[name], out var id) ? id : 0;

        public Task<Store> GetCurrentStoreAsync()
        {
            var host = accessor.HttpContext?.Request.Host.Host;
            return Task.FromResult(stores.Table.FirstOrDefault(s => s.Hosts.Split(',').Contains(host)) ?? stores.Table.First());
        }

        /// <summary>
        /// The store scope comes from a cookie here, even when there is only one store; nopCommerce
        /// reads it from the current customer's attributes and gives 0 while there are fewer than
        /// two stores.
        /// </summary>
        public Task<int> GetActiveStoreScopeConfigurationAsync() => Task.FromResult(stores.GetById(Cookie(StoreScopeCookie))?.Id ?? 0);

        /// <summary>
        /// Only the cookie or the lowest DisplayOrder decides the language here; nopCommerce also
        /// reads the customer's LanguageId attribute, which this ignores, so the value the seed
        /// saves has no effect.
        /// </summary>
        public Task<Language> GetWorkingLanguageAsync() =>
            Task.FromResult(languages.GetById(Cookie(LanguageCookie)) ?? languages.Table.OrderBy(l => l.DisplayOrder).First());

        /// <summary>
        /// Without a valid cookie the first customer is used, which is the administrator in the
        /// seed; nopCommerce would use a guest customer.
        /// </summary>
        public Task<Customer> GetCurrentCustomerAsync() => Task.FromResult(customers.GetById(Cookie(CustomerCookie)) ?? customers.Table.First());

        public string GetStoreLocation()
        {
            var request = accessor.HttpContext?.Request;
            return request == null ? GetCurrentStoreAsync().Result.Url : $"{request.Scheme}://{request.Host}{request.PathBase}/";
        }
    }
}

namespace Nop.Data
{
    /// <summary>In-memory table of one entity type, kept for the life of the host.</summary>
    public class Repository<T> where T : BaseEntity
    {
        private readonly List<T> _rows = new();

        /// <summary>
        /// Each read copies the list, but its entities are the stored objects, so editing one
        /// changes the row with no update call, unlike nopCommerce's database-backed Table.
        /// </summary>
        public IList<T> Table { get { lock (_rows) return _rows.ToList(); } }

        public T GetById(int id) => Table.FirstOrDefault(e => e.Id == id);

        public T Insert(T entity)
        {
            lock (_rows)
            {
                entity.Id = _rows.Count == 0 ? 1 : _rows.Max(r => r.Id) + 1;
                _rows.Add(entity);
            }
            return entity;
        }

        public void Delete(Func<T, bool> predicate) { lock (_rows) _rows.RemoveAll(e => predicate(e)); }
    }
}

namespace Nop.Core.Caching
{
    public class CacheKey(string key, params string[] prefixes)
    {
        public string Key { get; } = key;
        public string[] Prefixes { get; } = prefixes;
    }

    public interface IStaticCacheManager
    {
        CacheKey PrepareKeyForDefaultCache(CacheKey cacheKey, params object[] cacheKeyParameters);
        Task<T> GetAsync<T>(CacheKey key, Func<Task<T>> acquire);
        Task RemoveByPrefixAsync(string prefix, params object[] prefixParameters);
        Task ClearAsync();
    }

    public class MemoryCacheManager : IStaticCacheManager
    {
        private readonly ConcurrentDictionary<string, object> _items = new();

        public CacheKey PrepareKeyForDefaultCache(CacheKey cacheKey, params object[] cacheKeyParameters) =>
            new(string.Format(cacheKey.Key, cacheKeyParameters), cacheKey.Prefixes);

        public async Task<T> GetAsync<T>(CacheKey key, Func<Task<T>> acquire)
        {
            // Entries never expire here; nopCommerce gives each entry a cache time.
            if (_items.TryGetValue(key.Key, out var value))
                return (T)value;
            var result = await acquire();
            _items[key.Key] = result;
            return result;
        }

        public Task RemoveByPrefixAsync(string prefix, params object[] prefixParameters)
        {
            prefix = string.Format(prefix, prefixParameters);
            // Key text is matched by prefix, ignoring case, and CacheKey.Prefixes goes unused;
            // nopCommerce instead removes the entries registered under that prefix.
            foreach (var key in _items.Keys.Where(k => k.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)))
                _items.TryRemove(key, out _);
            return Task.CompletedTask;
        }

        public Task ClearAsync()
        {
            _items.Clear();
            return Task.CompletedTask;
        }
    }
}

namespace Nop.Core.Configuration
{
    public interface ISettings { }
}

namespace Nop.Core.Events
{
    public interface IEventPublisher { Task PublishAsync<TEvent>(TEvent @event); }

    /// <summary>Calls every registered consumer of the event, but none of a plug-in that is not installed.</summary>
    public class EventPublisher(IServiceProvider services) : IEventPublisher
    {
        public async Task PublishAsync<TEvent>(TEvent @event)
        {
            var uninstalled = services.GetRequiredService<IList<Nop.Services.Plugins.PluginDescriptor>>().Where(d => !d.Installed).Select(d => d.PluginType.Assembly).ToList();
            // A consumer that throws ends the loop here and the error reaches the caller;
            // nopCommerce logs the error and goes on with the next consumer.
            foreach (var consumer in services.GetServices<Nop.Services.Events.IConsumer<TEvent>>().Where(c => !uninstalled.Contains(c.GetType().Assembly)))
                await consumer.HandleEventAsync(@event);
        }
    }
}

namespace Nop.Core.Infrastructure
{
    public interface INopStartup
    {
        void ConfigureServices(IServiceCollection services, IConfiguration configuration);
        void Configure(IApplicationBuilder application);
        int Order { get; }
    }

    public interface INopFileProvider { string MapPath(string path); bool FileExists(string filePath); }

    public class NopFileProvider(IWebHostEnvironment environment) : INopFileProvider
    {
        public string MapPath(string path) => Path.Combine(environment.ContentRootPath, path.TrimStart('~', '/'));
        public bool FileExists(string filePath) => File.Exists(filePath);
    }

    /// <summary>Resolves from the current request's services, else from the scope that the host set, else from the root.</summary>
    public class EngineContext
    {
        public static EngineContext Current { get; } = new();
        public static readonly AsyncLocal<IServiceProvider> Scope = new();
        public IServiceProvider ServiceProvider { get; set; }

        public T Resolve<T>() where T : class =>
            (ServiceProvider.GetService<IHttpContextAccessor>()?.HttpContext?.RequestServices ?? Scope.Value ?? ServiceProvider).GetRequiredService<T>();
    }
}

namespace Nop.Core.Infrastructure.Mapper
{
    public interface IOrderedMapperProfile { int Order { get; } }

    public static class AutoMapperConfiguration
    {
        public static IMapper Mapper { get; private set; }

        public static void Init(IEnumerable<Profile> profiles) =>
            Mapper = new MapperConfiguration(cfg => cfg.AddProfiles(profiles.OrderBy(p => ((IOrderedMapperProfile)p).Order))).CreateMapper();
    }
}

namespace Nop.Core.Plugins
{
    public enum LoadPluginsMode { All, InstalledOnly }

    public interface IPluginFinder
    {
        Nop.Services.Plugins.PluginDescriptor GetPluginDescriptorBySystemName(string systemName, LoadPluginsMode loadMode = LoadPluginsMode.InstalledOnly);
    }
}

namespace Nop.Core.Domain.Stores
{
    public class Store : BaseEntity { public string Name { get; set; } public string Url { get; set; } public string Hosts { get; set; } }
}

namespace Nop.Core.Domain.Localization
{
    public class Language : BaseEntity { public string Name { get; set; } public string LanguageCulture { get; set; } public int DisplayOrder { get; set; } }

    public class LocaleStringResource : BaseEntity { public int LanguageId { get; set; } public string ResourceName { get; set; } public string ResourceValue { get; set; } }

    public class LocalizedProperty : BaseEntity
    {
        public int EntityId { get; set; }
        public int LanguageId { get; set; }
        public string LocaleKeyGroup { get; set; }
        public string LocaleKey { get; set; }
        public string LocaleValue { get; set; }
    }
}

namespace Nop.Core.Domain.Configuration
{
    public class Setting : BaseEntity { public string Name { get; set; } public string Value { get; set; } public int StoreId { get; set; } }
}

namespace Nop.Core.Domain.Customers
{
    public class Customer : BaseEntity
    {
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public List<string> RoleSystemNames { get; set; } = new();
    }

    public static class NopCustomerDefaults
    {
        public static string LanguageIdAttribute => "LanguageId";
        public static string AdministratorsRoleName => "Administrators";
        public static string RegisteredRoleName => "Registered";
    }

    public class RewardPointsSettings : Nop.Core.Configuration.ISettings { public bool Enabled { get; set; } }

    public class GenericAttribute : BaseEntity
    {
        public int EntityId { get; set; }
        public string KeyGroup { get; set; }
        public string Key { get; set; }
        public string Value { get; set; }
        public int StoreId { get; set; }
    }
}

namespace Nop.Core.Domain.Catalog
{
    public class Product : BaseEntity
    {
        public string Name { get; set; }
        public int ApprovedRatingSum { get; set; }
        public int NotApprovedRatingSum { get; set; }
        public int ApprovedTotalReviews { get; set; }
        public int NotApprovedTotalReviews { get; set; }
    }

    public class ProductReview : BaseEntity
    {
        public int CustomerId { get; set; }
        public int ProductId { get; set; }
        public int StoreId { get; set; }
        public bool IsApproved { get; set; }
        public string Title { get; set; }
        public string ReviewText { get; set; }
        public int Rating { get; set; }
        public DateTime CreatedOnUtc { get; set; }
    }

    public class ProductReviewApprovedEvent(ProductReview productReview) { public ProductReview ProductReview { get; } = productReview; }
}

namespace Nop.Core.Domain.Cms
{
    public class WidgetSettings : Nop.Core.Configuration.ISettings { public List<string> ActiveWidgetSystemNames { get; set; } = new(); }
}

namespace Nop.Core.Domain.Orders
{
    public class RewardPointsHistory : BaseEntity
    {
        public int CustomerId { get; set; }
        public int StoreId { get; set; }
        public int Points { get; set; }
        public int PointsBalance { get; set; }
        public string Message { get; set; }
        public DateTime CreatedOnUtc { get; set; }
        public DateTime? EndDateUtc { get; set; }
    }
}

namespace Nop.Core.Domain.Shipping
{
    internal class Marker { }
}

namespace Nop.Core.Domain.Messages
{
    public class MessageTemplate : BaseEntity
    {
        public string Name { get; set; }
        public string BccEmailAddresses { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public bool IsActive { get; set; }
        public int? AttachedDownloadId { get; set; }
        public int EmailAccountId { get; set; }
        public bool LimitedToStores { get; set; }
    }

    public class EmailAccount : BaseEntity { public string Email { get; set; } public string DisplayName { get; set; } }

    public class EmailAccountSettings : Nop.Core.Configuration.ISettings { public int DefaultEmailAccountId { get; set; } }

    public enum QueuedEmailPriority { Low = 0, High = 5 }

    public class QueuedEmail : BaseEntity
    {
        public QueuedEmailPriority Priority { get; set; }
        public string From { get; set; }
        public string FromName { get; set; }
        public string To { get; set; }
        public string ToName { get; set; }
        public string ReplyTo { get; set; }
        public string ReplyToName { get; set; }
        public string CC { get; set; }
        public string Bcc { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public string AttachmentFilePath { get; set; }
        public string AttachmentFileName { get; set; }
        public int? AttachedDownloadId { get; set; }
        public DateTime CreatedOnUtc { get; set; }
        public int EmailAccountId { get; set; }
    }
}
