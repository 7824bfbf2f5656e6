/*
 * Resolves a file or view name to a path under the working theme, trying several locations in turn
 * and caching the chosen path per theme and file. GetViewPathAsync normalizes a view name and
 * hands it to GetThemesPathAsync. Services are resolved from the engine context on each call.
 */
using MelveVo.Plugin.Payments.SezzleHostedCheckout.Infrastructure.Cache;
using Nop.Core.Caching;
using Nop.Core.Infrastructure;
using Nop.Services.Themes;

namespace MelveVo.Plugin.Payments.SezzleHostedCheckout.Helpers
{
    public class ResolveViewPathHelper
    {
        public static async Task<string> GetViewPathAsync(string viewname)
        {
            // The check ignores case, so "Info.CSHTML" does not get a second extension.
            if (!viewname.EndsWith(".cshtml", StringComparison.InvariantCultureIgnoreCase))
                viewname = viewname + ".cshtml";
            // For example "PaymentInfo" becomes "Views/PaymentInfo.cshtml".
            return await GetThemesPathAsync(@"Views/" + viewname);
        }

        public static async Task<string> GetThemesPathAsync(string file)
        {
            var currentThemeName = await EngineContext.Current.Resolve<IThemeContext>().GetWorkingThemeNameAsync();
            var cacheManager = EngineContext.Current.Resolve<IStaticCacheManager>();
            // The key holds both theme name and file, so each theme caches its own path, and the
            // lookup below runs only on a cache miss.
            var key = cacheManager.PrepareKeyForDefaultCache(ModelCacheEventConsumer.THEMES_PATH_CacheKey, currentThemeName, file);
            return await cacheManager.GetAsync(key, () => {

                var fileProvider = EngineContext.Current.Resolve<INopFileProvider>();
                var defaultpath = @"Themes/" + currentThemeName + @"//" + file;
                if (!fileProvider.FileExists(fileProvider.MapPath(defaultpath)))
                {
                    defaultpath = @"themes/default/" + file;
                    if (!fileProvider.FileExists(fileProvider.MapPath(defaultpath)))
                    {
                        // Order tried is store theme, store default theme, plugin theme, then
                        // plugin default; that last path is returned unchecked.
                        defaultpath = PluginLog.Folder + @"/themes/" + currentThemeName + @"/" + file;
                        if (!fileProvider.FileExists(fileProvider.MapPath(defaultpath)))
                            defaultpath = PluginLog.Folder + @"/themes/default/" + file;
                    }
                }
                return defaultpath;
            });
        }
    }
}
