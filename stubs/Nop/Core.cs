// Stand-in for nopCommerce 4.80's Nop.Core: the types and members the plugin calls, in nopCommerce's namespaces; own code.
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Stores;
using Nop.Core.Domain.Tax;

namespace Nop.Core
{
    public abstract class BaseEntity
    {
        public int Id { get; set; }
    }

    public class NopException : Exception
    {
        public NopException(string message) : base(message) { }
    }

    public static class MimeTypes
    {
        public const string ApplicationJson = "application/json";
        public const string ApplicationOctetStream = "application/octet-stream";
    }

    public interface IWebHelper
    {
        string GetStoreLocation();
        string GetCurrentRequestProtocol();
    }

    public interface IStoreContext
    {
        Task<Store> GetCurrentStoreAsync();
        Task<int> GetActiveStoreScopeConfigurationAsync();
    }

    public interface IWorkContext
    {
        Task<Customer> GetCurrentCustomerAsync();
        Task<TaxDisplayType> GetTaxDisplayTypeAsync();
    }
}

namespace Nop.Core.Caching
{
    public class CacheKey
    {
        public CacheKey(string key) => Key = key;

        public string Key { get; set; }
    }

    public interface IStaticCacheManager
    {
        CacheKey PrepareKeyForDefaultCache(CacheKey cacheKey, params object[] cacheKeyParameters);
        Task<T> GetAsync<T>(CacheKey key, Func<T> acquire);
        Task RemoveAsync(CacheKey cacheKey, params object[] cacheKeyParameters);
    }
}

namespace Nop.Core.Configuration
{
    public interface ISettings
    {
    }
}

namespace Nop.Core.Http.Extensions
{
    public static class SessionExtensions
    {
        public static async Task SetAsync<T>(this ISession session, string key, T value)
        {
            await session.LoadAsync();
            session.SetString(key, JsonSerializer.Serialize(value));
        }

        public static async Task<T> GetAsync<T>(this ISession session, string key)
        {
            await session.LoadAsync();
            var value = session.GetString(key);
            return value == null ? default : JsonSerializer.Deserialize<T>(value);
        }
    }
}

namespace Nop.Core.Infrastructure
{
    public interface INopFileProvider
    {
        string MapPath(string path);
        bool FileExists(string filePath);
    }

    public interface INopStartup
    {
        void ConfigureServices(IServiceCollection services, IConfiguration configuration);
        void Configure(IApplicationBuilder application);
        int Order { get; }
    }

    public interface IEngine
    {
        T Resolve<T>() where T : class;
    }

    /// <summary>Resolves from the current request's services, else from the root provider.</summary>
    public class NopEngine(IServiceProvider root) : IEngine
    {
        public T Resolve<T>() where T : class =>
            (root.GetService<IHttpContextAccessor>()?.HttpContext?.RequestServices ?? root).GetService<T>();
    }

    public static class EngineContext
    {
        /// <summary>
        /// Current stays null in this stub until Replace sets it, unlike nopCommerce, where reading
        /// EngineContext.Current creates and stores an engine when none exists yet.
        /// </summary>
        public static IEngine Current { get; private set; }

        public static IEngine Replace(IEngine engine) => Current = engine;
    }
}
