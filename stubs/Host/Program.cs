// The example host: stands in for the nopCommerce 4.80 web application. It loads the plugin from Plugins/ as
// nopCommerce does, serves the pages each job starts from, and the Sezzle and licence server stand-ins.
using ExampleHost;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Configuration;
using Nop.Core.Domain.Orders;
using Nop.Core.Infrastructure;
using Nop.Services.Attributes;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Customers;
using Nop.Services.Directory;
using Nop.Services.Discounts;
using Nop.Services.Events;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Services.Payments;
using Nop.Services.Security;
using Nop.Services.Stores;
using Nop.Services.Tax;
using Nop.Services.Themes;
using Nop.Web.Framework.Mvc.Routing;
using Nop.Web.Framework.Themes;
using ILogger = Nop.Services.Logging.ILogger;

var builder = WebApplication.CreateBuilder(args);
var contentRoot = builder.Environment.ContentRootPath;
// Only this one plugin folder is loaded, unlike nopCommerce, which scans every folder under
// Plugins.
var plugin = PluginHost.Load(Path.Combine(contentRoot, "Plugins", "MelveVo.Payments.SezzleHostedCheckout"));
var services = builder.Services;
var data = DataStore.Load(Path.Combine(contentRoot, "App_Data", "data.json"));

services.AddSingleton(data);
services.AddSingleton(plugin);
services.AddSingleton(TimeProvider.System);
services.AddSingleton<SezzleGatewayStandIn>();
services.AddSingleton<IStaticCacheManager, StaticCacheManager>();
services.AddSingleton<IThemeContext, ThemeContext>();
services.AddHttpContextAccessor();
services.AddHttpClient();
services.AddDistributedMemoryCache();
services.AddSession();
services.AddScoped<ISettingService, SettingService>();
services.AddScoped<HostServices>();
foreach (var type in new[] { typeof(IWebHelper), typeof(IStoreContext), typeof(IWorkContext), typeof(INopFileProvider), typeof(IProductService),
             typeof(IAddressService), typeof(ICustomerService), typeof(ICurrencyService), typeof(IStateProvinceService), typeof(ICountryService),
             typeof(IStoreService), typeof(IDiscountService), typeof(ILocalizationService), typeof(ILogger), typeof(INotificationService),
             typeof(IPermissionService), typeof(INopUrlHelper), typeof(ITaxService), typeof(IGenericAttributeService),
             typeof(IAttributeParser<CheckoutAttribute, CheckoutAttributeValue>) })
    services.AddScoped(type, sp => sp.GetRequiredService<HostServices>());
services.AddScoped<OrderServices>();
foreach (var type in new[] { typeof(IOrderService), typeof(IOrderProcessingService), typeof(IOrderTotalCalculationService),
             typeof(IShoppingCartService), typeof(IPaymentPluginManager), typeof(IPaymentService) })
    services.AddScoped(type, sp => sp.GetRequiredService<OrderServices>());

// every ISettings class, loaded for the current store
foreach (var type in typeof(ISettings).Assembly.GetTypes().Concat(plugin.Assembly.GetTypes())
             .Where(t => typeof(ISettings).IsAssignableFrom(t) && t.IsClass && !t.IsAbstract))
    services.AddScoped(type, sp => sp.GetRequiredService<ISettingService>().LoadSettingAsync(type, data.Stores[0].Id).GetAwaiter().GetResult());

// the plugin's event consumers and startups
foreach (var type in plugin.TypesOf<object>().Where(t => !t.ContainsGenericParameters))
    foreach (var consumer in type.GetInterfaces().Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IConsumer<>)))
        services.AddScoped(consumer, type);
var startups = plugin.TypesOf<INopStartup>().Select(t => (INopStartup)Activator.CreateInstance(t)).OrderBy(s => s.Order).ToList();
foreach (var startup in startups)
    startup.ConfigureServices(services, builder.Configuration);

services.AddControllersWithViews().AddApplicationPart(plugin.Assembly).AddRazorRuntimeCompilation();

var app = builder.Build();
EngineContext.Replace(new NopEngine(app.Services));

app.UseSession();
app.UseRouting();
foreach (var startup in startups)
    startup.Configure(app);
foreach (var routeProvider in plugin.TypesOf<IRouteProvider>().Select(t => (IRouteProvider)Activator.CreateInstance(t)).OrderByDescending(r => r.Priority))
    routeProvider.RegisterRoutes(app);
app.MapControllerRoute("areaRoute", "{area:exists}/{controller=Home}/{action=Index}/{id?}");
app.MapControllers();
app.Services.GetRequiredService<SezzleGatewayStandIn>().Map(app);
LicenceServerStandIn.Map(app);

app.Run();

public partial class Program
{
}
