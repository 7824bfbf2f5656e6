using Nop.Core.Caching;
using Nop.Services.Events;
using Nop.Web.Framework.Themes;

namespace MelveVo.Plugin.Payments.SezzleHostedCheckout.Infrastructure.Cache
{
    /// <summary>
    /// Model cache keys (used for caching of presentation layer models)
    /// </summary>
    public class ModelCacheEventConsumer
    {

        /// <summary>
        /// Gets the ThemesPath cache key
        /// </summary>
        public static CacheKey THEMES_PATH_CacheKey => new CacheKey(THEMES_PATH);

        public const string THEMES_PATH = "MelveVo.Themes_Path-{0}-{1}";
    }
}
