// Example host (stand-in for nopCommerce's services): plain in-memory implementations of the nopCommerce
// interfaces the plugin calls, over DataStore.
using System.Collections.Concurrent;
using System.Linq.Expressions;
using System.Text.Json;
using System.Xml.Linq;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Configuration;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Discounts;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Stores;
using Nop.Core.Domain.Tax;
using Nop.Core.Infrastructure;
using Nop.Services.Attributes;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Customers;
using Nop.Services.Directory;
using Nop.Services.Discounts;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Messages;
using Nop.Services.Security;
using Nop.Services.Stores;
using Nop.Services.Tax;
using Nop.Web.Framework.Mvc.Routing;
using ILogger = Nop.Services.Logging.ILogger;

namespace ExampleHost;

/// <summary>Lookups, request context, localization, notifications and the like.</summary>
public class HostServices(DataStore data, IHttpContextAccessor accessor, IWebHostEnvironment environment, LinkGenerator linkGenerator)
    : IWebHelper, IStoreContext, IWorkContext, INopFileProvider, IProductService, IAddressService, ICustomerService,
      ICurrencyService, IStateProvinceService, ICountryService, IStoreService, IDiscountService, ILocalizationService,
      ILogger, INotificationService, IPermissionService, INopUrlHelper, ITaxService, IGenericAttributeService,
      IAttributeParser<CheckoutAttribute, CheckoutAttributeValue>
{
    public const string NotificationsKey = "host.notifications";
    public const string StoreScopeKey = "host.storescope";

    private HttpContext Context => accessor.HttpContext;

    public string GetStoreLocation() => $"{Context.Request.Scheme}://{Context.Request.Host}{Context.Request.PathBase}/";
    public string GetCurrentRequestProtocol() => Context.Request.Scheme;

    /// <summary>
    /// The first store in the data is always the current one in this stub, whereas nopCommerce
    /// picks the store that matches the request host.
    /// </summary>
    public Task<Store> GetCurrentStoreAsync() => Task.FromResult(data.Stores[0]);
    public Task<int> GetActiveStoreScopeConfigurationAsync() => Task.FromResult(Context?.Session.GetInt32(StoreScopeKey) ?? 0);

    /// <summary>
    /// Every request acts as the first customer in the data here, whereas nopCommerce resolves the
    /// customer from authentication or the guest cookie.
    /// </summary>
    public Task<Customer> GetCurrentCustomerAsync() => Task.FromResult(data.Customers[0]);
    /// <summary>
    /// Tax display is fixed to excluding tax in this stub, unlike nopCommerce, where the tax
    /// settings and the customer decide it.
    /// </summary>
    public Task<TaxDisplayType> GetTaxDisplayTypeAsync() => Task.FromResult(TaxDisplayType.ExcludingTax);

    public string MapPath(string path) => Path.Combine(environment.ContentRootPath, path.TrimStart('~', '/').Replace("//", "/"));
    public bool FileExists(string filePath) => File.Exists(filePath);

    public Task<Product> GetProductByIdAsync(int productId) => Task.FromResult(data.Products.FirstOrDefault(p => p.Id == productId));
    public Task<Address> GetAddressByIdAsync(int addressId) => Task.FromResult(data.Addresses.FirstOrDefault(a => a.Id == addressId));
    public Task<Customer> GetCustomerByIdAsync(int customerId) => Task.FromResult(data.Customers.FirstOrDefault(c => c.Id == customerId));
    public Task<Currency> GetCurrencyByIdAsync(int currencyId) => Task.FromResult(data.Currencies.FirstOrDefault(c => c.Id == currencyId));
    public Task<StateProvince> GetStateProvinceByAddressAsync(Address address) => Task.FromResult(data.StateProvinces.FirstOrDefault(s => s.Id == address?.StateProvinceId));
    public Task<Country> GetCountryByAddressAsync(Address address) => Task.FromResult(data.Countries.FirstOrDefault(c => c.Id == address?.CountryId));
    public Task<Store> GetStoreByIdAsync(int storeId) => Task.FromResult(data.Stores.FirstOrDefault(s => s.Id == storeId));
    public Task<Discount> GetDiscountByIdAsync(int discountId) => Task.FromResult(data.Discounts.FirstOrDefault(d => d.Id == discountId));

    public Task<IList<DiscountUsageHistory>> GetAllDiscountUsageHistoryAsync(int? discountId = null, int? orderId = null) =>
        Task.FromResult<IList<DiscountUsageHistory>>(data.DiscountUsage
            .Where(h => (discountId == null || h.DiscountId == discountId) && (orderId == null || h.OrderId == orderId)).ToList());

    public Task<string> GetResourceAsync(string resourceKey) =>
        Task.FromResult(data.Resources.TryGetValue(resourceKey, out var value) ? value : resourceKey);

    /// <summary>
    /// The languageId argument is ignored, so one resource table serves every language in this
    /// stub.
    /// </summary>
    public Task AddOrUpdateLocaleResourceAsync(IDictionary<string, string> resources, int? languageId = null)
    {
        lock (data.Resources)
            foreach (var (key, value) in resources)
                data.Resources[key] = value;
        return Task.CompletedTask;
    }

    public Task DeleteLocaleResourcesAsync(string resourceNamePrefix, int? languageId = null)
    {
        lock (data.Resources)
            foreach (var key in data.Resources.Keys.Where(k => k.StartsWith(resourceNamePrefix, StringComparison.OrdinalIgnoreCase)).ToList())
                data.Resources.Remove(key);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Only the message and the exception's message are kept, and the customer argument is ignored;
    /// nopCommerce stores a full log entry with the exception details.
    /// </summary>
    public Task ErrorAsync(string message, Exception exception = null, Customer customer = null)
    {
        lock (data.ErrorLog)
            data.ErrorLog.Add($"{message} {exception?.Message}");
        return Task.CompletedTask;
    }

    /// <summary>Notifications wait in the session until a page with the admin layout shows them.</summary>
    private void Notify(string kind, string message)
    {
        // Messages wait as JSON in the session here rather than in TempData as in nopCommerce, and
        // the callers' encode flag is ignored, so no message is HTML-encoded.
        var list = JsonSerializer.Deserialize<List<string[]>>(Context.Session.GetString(NotificationsKey) ?? "[]");
        list.Add([kind, message]);
        Context.Session.SetString(NotificationsKey, JsonSerializer.Serialize(list));
    }

    public void SuccessNotification(string message, bool encode = true) => Notify("success", message);
    public void ErrorNotification(string message, bool encode = true) => Notify("error", message);

    /// <summary>
    /// Only the permission name is checked against one fixed list in the data, whereas nopCommerce
    /// checks the roles of the current customer.
    /// </summary>
    public Task<bool> AuthorizeAsync(string permissionSystemName) => Task.FromResult(data.Permissions.Contains(permissionSystemName));

    public string RouteUrl(string routeName, object values = null, string protocol = null) =>
        linkGenerator.GetUriByRouteValues(Context, routeName, values, protocol);

    /// <summary>
    /// One tax rate from the data applies to every product, attribute and fee, and the product and
    /// customer are ignored, whereas nopCommerce asks the active tax provider per tax category; for
    /// example 19.99 at a rate of 20 gives 19.99 × 120 / 100 = 23.988, rounded to 23.99.
    /// </summary>
    private decimal WithTax(decimal price, bool includingTax) => includingTax ? Math.Round(price * (100 + data.TaxRate) / 100, 2) : price;

    public Task<(decimal price, decimal taxRate)> GetProductPriceAsync(Product product, decimal price, bool includingTax, Customer customer) =>
        Task.FromResult((WithTax(price, includingTax), data.TaxRate));

    public Task<(decimal price, decimal taxRate)> GetCheckoutAttributePriceAsync(CheckoutAttribute ca, CheckoutAttributeValue cav, bool includingTax, Customer customer) =>
        Task.FromResult((WithTax(cav.PriceAdjustment, includingTax), data.TaxRate));

    public Task<(decimal price, decimal taxRate)> GetPaymentMethodAdditionalFeeAsync(decimal price, bool includingTax, Customer customer) =>
        Task.FromResult((WithTax(price, includingTax), data.TaxRate));

    private GenericAttribute FindAttribute(BaseEntity entity, string key, int storeId) =>
        data.GenericAttributes.FirstOrDefault(a => a.EntityId == entity.Id && a.KeyGroup == entity.GetType().Name && a.Key == key && a.StoreId == storeId);

    public Task SaveAttributeAsync<TPropType>(BaseEntity entity, string key, TPropType value, int storeId = 0)
    {
        lock (data.GenericAttributes)
        {
            var attribute = FindAttribute(entity, key, storeId);
            if (attribute != null)
                data.GenericAttributes.Remove(attribute);
            // Only a null value deletes the attribute here, and a value that is not a string is
            // stored as JSON; nopCommerce also deletes on an empty string and converts values with
            // type converters.
            if (value != null)
                data.Add(data.GenericAttributes, new GenericAttribute
                {
                    EntityId = entity.Id, KeyGroup = entity.GetType().Name, Key = key, StoreId = storeId,
                    Value = value as string ?? JsonSerializer.Serialize(value)
                });
        }
        return Task.CompletedTask;
    }

    public Task<TPropType> GetAttributeAsync<TPropType>(BaseEntity entity, string key, int storeId = 0, TPropType defaultValue = default)
    {
        var value = FindAttribute(entity, key, storeId)?.Value;
        if (value == null)
            return Task.FromResult(defaultValue);
        return Task.FromResult(typeof(TPropType) == typeof(string) ? (TPropType)(object)value : JsonSerializer.Deserialize<TPropType>(value));
    }

    public Task<IList<GenericAttribute>> GetAttributesForEntityAsync(int entityId, string keyGroup) =>
        Task.FromResult<IList<GenericAttribute>>(data.GenericAttributes.Where(a => a.EntityId == entityId && a.KeyGroup == keyGroup).ToList());

    public Task DeleteAttributeAsync(GenericAttribute attribute)
    {
        lock (data.GenericAttributes)
            data.GenericAttributes.Remove(attribute);
        return Task.CompletedTask;
    }

    /// <summary>Reads &lt;Attributes&gt;&lt;Attribute ID="a"&gt;&lt;Value&gt;v&lt;/Value&gt;...</summary>
    public async IAsyncEnumerable<(CheckoutAttribute attribute, IAsyncEnumerable<CheckoutAttributeValue> values)> ParseAttributeValues(string attributesXml)
    {
        if (string.IsNullOrWhiteSpace(attributesXml))
            yield break;

        foreach (var element in XElement.Parse(attributesXml).Elements("Attribute"))
        {
            var attribute = data.CheckoutAttributes.FirstOrDefault(a => a.Id == (int)element.Attribute("ID"));
            if (attribute == null)
                continue;
            var values = element.Elements("Value").Select(v => data.CheckoutAttributeValues.FirstOrDefault(x => x.Id == (int)v && x.AttributeId == attribute.Id));
            yield return (attribute, values.Where(v => v != null).ToAsyncEnumerable());
        }
        await Task.CompletedTask;
    }
}

/// <summary>Settings as nopCommerce keeps them: "class.property" per store, store 0 shared; values kept as JSON.</summary>
public class SettingService(DataStore data) : ISettingService
{
    private static string Key(Type type, string property) => $"{type.Name}.{property}".ToLowerInvariant();

    private static string Key<T, TPropType>(Expression<Func<T, TPropType>> keySelector) =>
        Key(typeof(T), ((MemberExpression)keySelector.Body).Member.Name);

    private Setting Find(string key, int storeId) => data.Settings.FirstOrDefault(s => s.Name == key.ToLowerInvariant() && s.StoreId == storeId);

    public Task<ISettings> LoadSettingAsync(Type type, int storeId = 0)
    {
        var settings = (ISettings)Activator.CreateInstance(type);
        foreach (var property in type.GetProperties().Where(p => p.CanWrite))
        {
            var setting = Find(Key(type, property.Name), storeId) ?? Find(Key(type, property.Name), 0);
            if (setting != null)
                property.SetValue(settings, setting.Value?.Deserialize(property.PropertyType));
        }
        return Task.FromResult(settings);
    }

    public async Task<T> LoadSettingAsync<T>(int storeId = 0) where T : ISettings, new() => (T)await LoadSettingAsync(typeof(T), storeId);

    public Task SetSettingAsync<T>(string key, T value, int storeId = 0, bool clearCache = true)
    {
        lock (data.Settings)
        {
            var setting = Find(key, storeId);
            if (setting == null)
                data.Settings.Add(setting = new Setting { Name = key.ToLowerInvariant(), StoreId = storeId });
            // Values are stored as JSON nodes, where nopCommerce stores strings made by type
            // converters, and clearCache is ignored because nothing here is cached.
            setting.Value = JsonSerializer.SerializeToNode(value);
        }
        return Task.CompletedTask;
    }

    public T GetSettingByKey<T>(string key, T defaultValue = default, int storeId = 0, bool loadSharedValueIfNotFound = false)
    {
        var setting = Find(key, storeId) ?? (loadSharedValueIfNotFound ? Find(key, 0) : null);
        return setting?.Value == null ? defaultValue : setting.Value.Deserialize<T>();
    }

    public async Task SaveSettingAsync<T>(T settings, int storeId = 0) where T : ISettings, new()
    {
        foreach (var property in typeof(T).GetProperties().Where(p => p.CanRead && p.CanWrite))
            await SetSettingAsync(Key(typeof(T), property.Name), property.GetValue(settings), storeId);
    }

    public Task SaveSettingAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, int storeId = 0, bool clearCache = true) where T : ISettings, new() =>
        SetSettingAsync(Key(keySelector), keySelector.Compile()(settings), storeId);

    public async Task SaveSettingOverridablePerStoreAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, bool overrideForStore, int storeId = 0, bool clearCache = true) where T : ISettings, new()
    {
        if (overrideForStore || storeId == 0)
            await SaveSettingAsync(settings, keySelector, storeId);
        else
            lock (data.Settings)
                data.Settings.Remove(Find(Key(keySelector), storeId));
    }

    public Task<bool> SettingExistsAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, int storeId = 0) where T : ISettings, new() =>
        Task.FromResult(Find(Key(keySelector), storeId) != null);

    public Task DeleteSettingAsync<T>() where T : ISettings, new()
    {
        var keys = typeof(T).GetProperties().Select(p => Key(typeof(T), p.Name)).ToHashSet();
        lock (data.Settings)
            data.Settings.RemoveAll(s => keys.Contains(s.Name));
        return Task.CompletedTask;
    }

    public Task ClearCacheAsync() => Task.CompletedTask;
}

public class StaticCacheManager : IStaticCacheManager
{
    private readonly ConcurrentDictionary<string, object> _cache = new();

    /// <summary>
    /// The parameters are formatted into the key as they are, without nopCommerce's conversion of
    /// entities and lists into key parts, and the key's cache time is dropped.
    /// </summary>
    public CacheKey PrepareKeyForDefaultCache(CacheKey cacheKey, params object[] cacheKeyParameters) =>
        new(string.Format(cacheKey.Key, cacheKeyParameters));

    /// <summary>
    /// Entries never expire in this stub, unlike nopCommerce's cache, which removes them after the
    /// key's cache time.
    /// </summary>
    public Task<T> GetAsync<T>(CacheKey key, Func<T> acquire) => Task.FromResult((T)_cache.GetOrAdd(key.Key, _ => acquire()));

    public Task RemoveAsync(CacheKey cacheKey, params object[] cacheKeyParameters)
    {
        _cache.TryRemove(PrepareKeyForDefaultCache(cacheKey, cacheKeyParameters).Key, out _);
        return Task.CompletedTask;
    }
}
