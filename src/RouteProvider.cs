/*
 * Registers two named routes that send fixed URLs under plugins/sezzlehostedcheckoutpayment to the
 * confirm and cancel callback actions of the SezzleHostedCheckoutPayment controller, taking each
 * route name from SezzleHostedCheckoutDefaults.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Routing;
using Nop.Web.Framework.Mvc.Routing;

namespace MelveVo.Plugin.Payments.SezzleHostedCheckout
{
    /// <summary>
    /// Represents plugin route provider
    /// </summary>
    public class RouteProvider : IRouteProvider
    {
        /// <summary>
        /// Register routes
        /// </summary>
        /// <param name="endpointRouteBuilder">Route builder</param>
        public void RegisterRoutes(IEndpointRouteBuilder endpointRouteBuilder)
        {
            // URLs generated from the ConfirmCallbackHandlerRoute name follow this path, so
            // changing it changes the address the confirm callback action answers on.
            endpointRouteBuilder.MapControllerRoute(SezzleHostedCheckoutDefaults.ConfirmCallbackHandlerRoute, "plugins/sezzlehostedcheckoutpayment/confirmcallbackhandler",
                new { controller = "SezzleHostedCheckoutPayment", action = "ConfirmCallbackHandler" });

            // Both routes name the same controller, so renaming it requires updating both
            // anonymous objects.
            endpointRouteBuilder.MapControllerRoute(SezzleHostedCheckoutDefaults.CancelCallbackHandlerRoute, "plugins/sezzlehostedcheckoutpayment/cancelcallbackhandler",
                new { controller = "SezzleHostedCheckoutPayment", action = "CancelCallbackHandler" });
        }

        /// <summary>
        /// Gets a priority of route provider
        /// </summary>
        public int Priority => 100;
    }
}
