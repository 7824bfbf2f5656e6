// Stand-in for nopCommerce 4.80's Nop.Web.Framework and Nop.Web types that the plugin calls, in nopCommerce's
// namespaces; own code.
using System.ComponentModel;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Catalog;
using Nop.Core.Infrastructure;
using Nop.Services.Localization;
using Nop.Services.Security;
using Nop.Services.Themes;
using Nop.Web.Framework;

namespace Nop.Web.Framework
{
    public static class AreaNames
    {
        public const string ADMIN = "Admin";
    }
}

namespace Nop.Web.Framework.Components
{
    public abstract class NopViewComponent : ViewComponent
    {
        public Task<IViewComponentResult> ViewAsync<TModel>(string viewName, TModel model) =>
            Task.FromResult<IViewComponentResult>(View(viewName, model));
    }
}

namespace Nop.Web.Framework.Controllers
{
    public abstract class BasePaymentController : Controller
    {
    }
}

namespace Nop.Web.Areas.Admin.Controllers
{
    [Area(AreaNames.ADMIN)]
    public abstract class BaseAdminController : Controller
    {
    }
}

namespace Nop.Web.Areas.Admin.Models.Common
{
    public enum SystemWarningLevel { Pass, Recommendation, CopyrightRemovalKey, Warning, Fail }

    public class SystemWarningModel
    {
        public SystemWarningLevel Level { get; set; }
        public string Text { get; set; }
        public bool DontEncode { get; set; }
    }

    public class SystemWarningCreatedEvent
    {
        public IList<SystemWarningModel> SystemWarnings { get; } = new List<SystemWarningModel>();
    }
}

namespace Nop.Web.Framework.Infrastructure
{
    /// <summary>The stand-in's public widget zone names; the plugin's ZoneList.txt lists the same names.</summary>
    public static class PublicWidgetZones
    {
        public static string ContentBefore => "content_before";
        public static string ShoppingCartTop => "cart_summary_totals_after";
        public static string ProductDetailsTop => "productdetails_essential_before";
        public static string ProductBoxAddinfoAfter => "productbox_add_info_before";
    }
}

namespace Nop.Web.Framework.Infrastructure.Extensions
{
    public static class HttpClientBuilderExtensions
    {
        /// <summary>
        /// Sends the client's calls to the address in the host's "Proxy:Address" setting: its scheme, host and
        /// port (and path prefix) replace the request's; unset, calls go out as they are.
        /// </summary>
        public static IHttpClientBuilder WithProxy(this IHttpClientBuilder builder) =>
            builder.AddHttpMessageHandler(sp => new AddressSwapHandler(sp.GetRequiredService<IConfiguration>()["Proxy:Address"]));

        /// <summary>
        /// nopCommerce's WithProxy leaves the request address as it is and sends the call through
        /// the web proxy set in the store's proxy settings. This stub instead rewrites the address
        /// from configuration, so the request's own host is dropped.
        /// </summary>
        private class AddressSwapHandler(string address) : DelegatingHandler
        {
            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                if (!string.IsNullOrEmpty(address))
                    request.RequestUri = new Uri(address.TrimEnd('/') + request.RequestUri.PathAndQuery);
                return base.SendAsync(request, cancellationToken);
            }
        }
    }
}

namespace Nop.Web.Framework.Mvc.Filters
{
    public class CheckPermissionAttribute : TypeFilterAttribute
    {
        public CheckPermissionAttribute(string permissionSystemName) : base(typeof(CheckPermissionFilter)) =>
            Arguments = [permissionSystemName];

        private class CheckPermissionFilter(string permissionSystemName, IPermissionService permissionService) : IAsyncAuthorizationFilter
        {
            public async Task OnAuthorizationAsync(AuthorizationFilterContext context)
            {
                if (!await permissionService.AuthorizeAsync(permissionSystemName))
                    context.Result = new StatusCodeResult(403);
            }
        }
    }
}

namespace Nop.Web.Framework.Mvc.ModelBinding
{
    public class NopResourceDisplayNameAttribute(string resourceKey) : DisplayNameAttribute(resourceKey)
    {
        public override string DisplayName =>
            EngineContext.Current?.Resolve<ILocalizationService>()?.GetResourceAsync(DisplayNameValue).GetAwaiter().GetResult() ?? DisplayNameValue;
    }
}

namespace Nop.Web.Framework.Mvc.Routing
{
    public interface IRouteProvider
    {
        void RegisterRoutes(IEndpointRouteBuilder endpointRouteBuilder);
        int Priority { get; }
    }

    public interface INopUrlHelper
    {
        string RouteUrl(string routeName, object values = null, string protocol = null);
    }
}

namespace Nop.Web.Framework.Models
{
    public record BaseNopModel
    {
    }

    public interface ISettingsModel
    {
        int ActiveStoreScopeConfiguration { get; set; }
    }
}

namespace Nop.Web.Framework.Themes
{
    /// <summary>The example host's theme: the default one.</summary>
    public class ThemeContext : IThemeContext
    {
        /// <summary>
        /// nopCommerce's ThemeContext picks the working theme from the customer's and the store's
        /// settings. This stub always answers DefaultClean.
        /// </summary>
        public Task<string> GetWorkingThemeNameAsync() => Task.FromResult("DefaultClean");
    }
}

namespace Nop.Web.Models.Catalog
{
    public record ProductPriceModel
    {
        public decimal? PriceValue { get; set; }
    }

    public record ProductDetailsModel
    {
        public int Id { get; set; }
        public ProductType ProductType { get; set; }
        public ProductPriceModel ProductPrice { get; set; } = new();
        public IList<ProductDetailsModel> AssociatedProducts { get; set; } = new List<ProductDetailsModel>();
    }

    public record ProductOverviewModel
    {
        public int Id { get; set; }
        public ProductType ProductType { get; set; }
        public ProductPriceModel ProductPrice { get; set; } = new();
    }
}
