// Stand-in for nopCommerce's shop (Nop.Web): loads the plug-in the way the shop does and serves the pages that its jobs need.
using AutoMapper;
using Microsoft.Extensions.FileProviders;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Configuration;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Cms;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.Stores;
using Nop.Core.Events;
using Nop.Core.Infrastructure;
using Nop.Core.Infrastructure.Mapper;
using Nop.Core.Plugins;
using Nop.Data;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Customers;
using Nop.Services.Events;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Services.Plugins;
using Nop.Services.Security;
using Nop.Services.Stores;
using Nop.Web.Framework.Themes;

var builder = WebApplication.CreateBuilder(args);
builder.WebHost.UseUrls("http://127.0.0.1:5080");
var services = builder.Services;
var mvc = services.AddControllersWithViews().AddRazorRuntimeCompilation().AddJsonOptions(o => o.JsonSerializerOptions.PropertyNamingPolicy = null);
services.AddHttpContextAccessor();
services.AddSingleton(typeof(Repository<>));
services.AddSingleton<IStaticCacheManager, MemoryCacheManager>();
services.AddSingleton<INopFileProvider, NopFileProvider>();
services.AddScoped<WebContext>();
services.AddScoped<IStoreContext>(sp => sp.GetRequiredService<WebContext>());
services.AddScoped<IWorkContext>(sp => sp.GetRequiredService<WebContext>());
services.AddScoped<IWebHelper>(sp => sp.GetRequiredService<WebContext>());
services.AddScoped<MessageService>();
services.AddScoped<IMessageTemplateService>(sp => sp.GetRequiredService<MessageService>());
services.AddScoped<IEmailAccountService>(sp => sp.GetRequiredService<MessageService>());
services.AddScoped<IQueuedEmailService>(sp => sp.GetRequiredService<MessageService>());
services.AddScoped<PluginService>();
services.AddScoped<IPluginFinder>(sp => sp.GetRequiredService<PluginService>());
services.AddScoped<ISettingService, SettingService>();
services.AddScoped<ILanguageService, LanguageService>();
services.AddScoped<ILocalizationService, LocalizationService>();
services.AddScoped<IStoreService, StoreService>();
services.AddScoped<IGenericAttributeService, GenericAttributeService>();
services.AddScoped<ICustomerService, CustomerService>();
services.AddScoped<IProductService, ProductService>();
services.AddScoped<IRewardPointService, RewardPointService>();
services.AddScoped<Nop.Services.Logging.ILogger, DefaultLogger>();
services.AddScoped<IPermissionService, PermissionService>();
services.AddScoped<ITokenizer, Tokenizer>();
services.AddScoped<IMessageTokenProvider, MessageTokenProvider>();
services.AddScoped<IWorkflowMessageService, WorkflowMessageService>();
services.AddScoped<INotificationService, NotificationService>();
services.AddScoped<IEventPublisher, EventPublisher>();
services.AddScoped<IThemeContext, ThemeContext>();

// The plug-ins: descriptors from plugin.json, their types registered as the shop does
var descriptors = PluginService.LoadDescriptors(Path.Combine(builder.Environment.ContentRootPath, "Plugins"));
services.AddSingleton(descriptors);
var startups = new List<INopStartup>();
var profiles = new List<Profile>();
var assemblies = descriptors.Select(d => d.PluginType.Assembly).Distinct().ToList();
assemblies.ForEach(a => mvc.AddApplicationPart(a));
foreach (var type in assemblies.Append(typeof(ISettings).Assembly).SelectMany(a => a.GetTypes()).Where(t => t.IsClass && !t.IsAbstract))
{
    if (typeof(ISettings).IsAssignableFrom(type))
        services.AddScoped(type, sp => sp.GetRequiredService<ISettingService>().LoadSettingAsync(type, sp.GetRequiredService<IStoreContext>().GetCurrentStoreAsync().Result.Id).Result);
    if (typeof(IPlugin).IsAssignableFrom(type))
        services.AddScoped(type);
    if (typeof(INopStartup).IsAssignableFrom(type))
        startups.Add((INopStartup)Activator.CreateInstance(type));
    if (typeof(IOrderedMapperProfile).IsAssignableFrom(type))
        profiles.Add((Profile)Activator.CreateInstance(type));
    foreach (var consumer in type.GetInterfaces().Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IConsumer<>)))
        services.AddScoped(consumer, type);
}
startups = startups.OrderBy(s => s.Order).ToList();
startups.ForEach(s => s.ConfigureServices(services, builder.Configuration));
AutoMapperConfiguration.Init(profiles);

var app = builder.Build();
EngineContext.Current.ServiceProvider = app.Services;
var jquery = Path.Combine(app.Environment.ContentRootPath, "node_modules/jquery/dist");
if (Directory.Exists(jquery))
    app.UseStaticFiles(new StaticFileOptions { FileProvider = new PhysicalFileProvider(jquery), RequestPath = "/lib/jquery" });
startups.ForEach(s => s.Configure(app));
app.MapControllerRoute("areas", "{area:exists}/{controller=Home}/{action=Index}/{id?}");

using (var scope = app.Services.CreateScope())
{
    EngineContext.Scope.Value = scope.ServiceProvider;
    // Data lives only in memory here, so this seed rebuilds it on every start, unlike
    // nopCommerce's database. The reviews' hard-coded ids follow insert order, numbered from 1:
    // products 1 and 2, customers 2 to 4, store 1.
    await Seed(scope.ServiceProvider);
    var plugins = scope.ServiceProvider.GetRequiredService<PluginService>();
    foreach (var descriptor in descriptors)
        await plugins.InstallAsync(descriptor);
    EngineContext.Scope.Value = null;
}
app.Run();

// Two stores, two languages, an admin, registered customers and a guest, products, reviews and an e-mail account
static async Task Seed(IServiceProvider sp)
{
    T Add<T>(T entity) where T : BaseEntity => sp.GetRequiredService<Repository<T>>().Insert(entity);
    Add(new Store { Name = "Your store", Url = "http://localhost/", Hosts = "localhost,127.0.0.1" });
    Add(new Store { Name = "Second store", Url = "http://store2.local/", Hosts = "store2.local" });
    Add(new Language { Name = "English", LanguageCulture = "en-US", DisplayOrder = 1 });
    var german = Add(new Language { Name = "Deutsch", LanguageCulture = "de-DE", DisplayOrder = 2 });
    Add(new Customer { Email = "admin@example.com", FirstName = "Ada", LastName = "Admin", RoleSystemNames = { "Administrators", "Registered" } });
    var john = Add(new Customer { Email = "john@example.com", FirstName = "John", LastName = "Smith", RoleSystemNames = { "Registered" } });
    Add(new Customer { Email = "jane@example.com", FirstName = "Jane", LastName = "Doe", RoleSystemNames = { "Registered" } });
    Add(new Customer { RoleSystemNames = { "Guests" } });
    var shirt = Add(new Product { Name = "Blue shirt" });
    Add(new Product { Name = "Red hat" });
    var day = new DateTime(2026, 1, 1, 0, 0, 0, DateTimeKind.Utc);
    Add(new ProductReview { ProductId = 1, CustomerId = 2, StoreId = 1, Title = "Fits well", ReviewText = "Good cloth.", Rating = 5, CreatedOnUtc = day });
    Add(new ProductReview { ProductId = 1, CustomerId = 3, StoreId = 1, Title = "Nice colour", ReviewText = "A <b>deep</b> blue.", Rating = 4, IsApproved = true, CreatedOnUtc = day.AddDays(1) });
    Add(new ProductReview { ProductId = 2, CustomerId = 2, StoreId = 1, Title = "Warm", ReviewText = "Keeps the rain off.", Rating = 4, IsApproved = true, CreatedOnUtc = day.AddDays(2) });
    Add(new ProductReview { ProductId = 2, CustomerId = 4, StoreId = 1, Title = "Too big", ReviewText = "By a guest.", Rating = 2, CreatedOnUtc = day.AddDays(3) });
    Add(new EmailAccount { Email = "shop@example.com", DisplayName = "Your store" });
    var settings = sp.GetRequiredService<ISettingService>();
    await settings.SaveSettingAsync(new RewardPointsSettings { Enabled = true });
    await settings.SaveSettingAsync(new EmailAccountSettings { DefaultEmailAccountId = 1 });
    await settings.SaveSettingAsync(new WidgetSettings());
    await sp.GetRequiredService<ILocalizationService>().SaveLocalizedValueAsync(shirt, p => p.Name, "Blaues Hemd", german.Id);
    await sp.GetRequiredService<IGenericAttributeService>().SaveAttributeAsync(john, NopCustomerDefaults.LanguageIdAttribute, german.Id, 1);
}

public partial class Program { }
