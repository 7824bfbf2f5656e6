/*
 * Renders Sezzle promotional messaging into storefront widget zones. Each call needs a zone name
 * and a configured merchant id, then branches on the zone: ContentBefore gets the script library
 * view, zones starting with "cart_summary_totals_after" get the cart total, and product detail and
 * product box zones get the product price. Every amount must be non-zero and pass the optional
 * minimum before ConvertToCents turns it into the info view's amount. A zone or data that fits no
 * branch returns empty content, so nothing is rendered. Debug lines are written through
 * DebugMessage only when the setting enables them.
 */
using MelveVo.Plugin.Payments.SezzleHostedCheckout.Domain;
using MelveVo.Plugin.Payments.SezzleHostedCheckout.Extentions;
using MelveVo.Plugin.Payments.SezzleHostedCheckout.Models;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Stores;
using Nop.Core.Domain.Tax;
using Nop.Services.Orders;
using Nop.Web.Framework.Components;
using Nop.Web.Framework.Infrastructure;

namespace MelveVo.Plugin.Payments.SezzleHostedCheckout.Components
{
    [ViewComponent(Name = "SezzleHostedCheckoutLibrary")]
    public class SezzleHostedCheckoutLibraryViewComponent : NopViewComponent
    {
        private readonly IShoppingCartService shoppingCartService;
        private readonly IOrderTotalCalculationService orderTotalCalculationService;
        private readonly IWorkContext workContext;
        private readonly IStoreContext storeContext;
        private readonly TaxSettings taxSettings;
        private readonly SezzleHostedCheckoutSettings sezzleHostedCheckoutSettings;
        /// <summary>
        /// Copied from settings once in the constructor, so a setting change made later is not seen
        /// by this instance.
        /// </summary>
        private readonly bool showDebugInfo;
        /// <summary>
        /// Nullable, and DebugMessage checks it for null before use.
        /// </summary>
        private ZENDATRALogger? zendatraLogger;

        public SezzleHostedCheckoutLibraryViewComponent(
            IShoppingCartService shoppingCartService,
            IOrderTotalCalculationService orderTotalCalculationService,
            IWorkContext workContext,
            IStoreContext storeContext,
            TaxSettings taxSettings,
            SezzleHostedCheckoutSettings sezzleHostedCheckoutSettings, 
            ZENDATRALogger zendatraLogger)
        {
            this.shoppingCartService = shoppingCartService;
            this.orderTotalCalculationService = orderTotalCalculationService;
            this.workContext = workContext;
            this.storeContext = storeContext;
            this.taxSettings = taxSettings;
            this.sezzleHostedCheckoutSettings = sezzleHostedCheckoutSettings;
            showDebugInfo = this.sezzleHostedCheckoutSettings.showDebugInfo;
            this.zendatraLogger = zendatraLogger;
        }

        /// <summary>
        /// Does nothing unless debug output is enabled and a logger is present, so callers can log
        /// freely.
        /// </summary>
        private async Task DebugMessage(string message)
        {
            if(showDebugInfo && zendatraLogger != null )
            await zendatraLogger.LogMessageAsync(message);
        }

        public async Task<IViewComponentResult> InvokeAsync(string widgetZone, object additionalData)
        {
            // With no zone name there is nothing to match, so empty content is returned.
            if (string.IsNullOrWhiteSpace(widgetZone))
                return Content("");

            // The library URL carries the merchant id as its uuid, so without one no branch
            // renders anything.
            if (string.IsNullOrWhiteSpace(sezzleHostedCheckoutSettings.MerchantId))
                return Content("");

            if (widgetZone.Equals(PublicWidgetZones.ContentBefore))
            {
                // USA_CA mode loads from the widget host; any other mode loads from the
                // widget-cert host.
                var libraryUrl = sezzleHostedCheckoutSettings.CountryAPIMode == CountryAPIMode.USA_CA
                    ? $"https://widget.sezzle.com/v1/javascript/price-widget?uuid={sezzleHostedCheckoutSettings.MerchantId}"
                    : $"https://widget-cert.sezzle.com/v1/javascript/price-widget?uuid={sezzleHostedCheckoutSettings.MerchantId}";

                var model = new PaymentLibraryModel
                {
                    LibraryUrl = libraryUrl,
                    MessageTheme = sezzleHostedCheckoutSettings.PromotionalMessageTheme.ToString(),
                    MessageType = sezzleHostedCheckoutSettings.PromotionalMessageType.ToString(),
                };
                
                // This branch returns before the debug line below, so library renders are never
                // logged.
                return await base.ViewAsync(PluginLog.Folder + "/Views/Components/PromotionalMessagingLibrary.cshtml", model);
            }

            await DebugMessage($"InvokeAsync Sezzle {widgetZone}");

            var messagingInfoModel = new PromotionalMessagingInfoModel();

            // StartsWith lets zone names with a suffix match the cart summary branch.
            if (widgetZone.StartsWith("cart_summary_totals_after"))
            {
                var cart = await shoppingCartService.GetShoppingCartAsync(await workContext.GetCurrentCustomerAsync(), ShoppingCartType.ShoppingCart, (await storeContext.GetCurrentStoreAsync()).Id);
                if (!cart.Any())
                    return Content("");

                // The total includes the payment method additional fee and may be null, in which
                // case the subtotal below is used.
                var orderTotalResult = await orderTotalCalculationService.GetShoppingCartTotalAsync(cart, usePaymentMethodAdditionalFee: true);
                var orderTotal = orderTotalResult.shoppingCartTotal;

                if (!orderTotal.HasValue)
                {
                    // The subtotal includes tax only when the customer sees prices including tax
                    // and the tax settings don't force tax out of the subtotal.
                    var inclTax = await workContext.GetTaxDisplayTypeAsync() == TaxDisplayType.IncludingTax && !taxSettings.ForceTaxExclusionFromOrderSubtotal;
                    var subTotalResult = await orderTotalCalculationService.GetShoppingCartSubTotalAsync(cart, inclTax);
                    // The subtotal without discount is taken, so discounts don't lower the
                    // fallback amount.
                    orderTotal = subTotalResult.subTotalWithoutDiscount;
                }

                await DebugMessage($"InvokeAsync Sezzle {widgetZone} - orderTotalResult: {orderTotal}");
                // A missing or zero amount hides the message.
                if (!orderTotal.HasValue || orderTotal.Value == decimal.Zero)
                    return Content("");

                // The comparison is strict: with a minimum of 35, a total of 20 hides the message
                // and a total of exactly 35 shows it.
                if (sezzleHostedCheckoutSettings.MinimumSubTotalAmount.HasValue && orderTotal.Value < sezzleHostedCheckoutSettings.MinimumSubTotalAmount.Value)
                        return Content("");

                messagingInfoModel.PageType = "Cart Total";
                messagingInfoModel.Amount = orderTotal.Value.ConvertToCents();

                return await base.ViewAsync(PluginLog.Folder + "/Views/Components/PromotionalMessagingInfo.cshtml", messagingInfoModel);
            }

            // The cart branch above does not use additionalData, but both product branches below
            // need it.
            if (additionalData == null)
                return Content("");

            if (widgetZone.StartsWith("productdetails_essential_before"))
            {
                // Any other model type falls through to the empty result after this block.
                if (additionalData is Nop.Web.Models.Catalog.ProductDetailsModel productModel)
                {
                    messagingInfoModel.ProductId = productModel.Id;

                    // A null ProductPrice gives a null price, which the next check treats like
                    // zero.
                    var productPrice = productModel.ProductPrice?.PriceValue;
                    if (!productPrice.HasValue || productPrice.Value == decimal.Zero)
                        return Content("");

                    if (sezzleHostedCheckoutSettings.MinimumSubTotalAmount.HasValue && productPrice.Value < sezzleHostedCheckoutSettings.MinimumSubTotalAmount.Value)
                            return Content("");

                    // Grouped products get no message, and neither do products with associated
                    // products.
                    if (productModel.ProductType == Nop.Core.Domain.Catalog.ProductType.GroupedProduct)
                        return Content("");

                    if (productModel.AssociatedProducts.Any())
                        return Content("");

                    messagingInfoModel.PageType = "Product";
                    messagingInfoModel.Amount = productPrice.Value.ConvertToCents();

                    return await base.ViewAsync(PluginLog.Folder + "/Views/Components/PromotionalMessagingInfo.cshtml", messagingInfoModel);
                }

                return Content("");
            }

            // Unlike the details branch, no ProductId is set here and associated products are not
            // checked.
            if (widgetZone.StartsWith("productbox_add_info_before"))
            {

                if (additionalData is Nop.Web.Models.Catalog.ProductOverviewModel productOverviewModel)
                {
                    var productPrice = productOverviewModel.ProductPrice?.PriceValue;
                    if (!productPrice.HasValue || productPrice.Value == decimal.Zero)
                        return Content("");

                    if (sezzleHostedCheckoutSettings.MinimumSubTotalAmount.HasValue && productPrice.Value < sezzleHostedCheckoutSettings.MinimumSubTotalAmount.Value)
                        return Content("");

                    if (productOverviewModel.ProductType == Nop.Core.Domain.Catalog.ProductType.GroupedProduct)
                        return Content("");

                    messagingInfoModel.PageType = "Product";
                    messagingInfoModel.Amount = productPrice.Value.ConvertToCents();

                    return await base.ViewAsync(PluginLog.Folder + "/Views/Components/PromotionalMessagingInfo.cshtml", messagingInfoModel);
                }

                return Content("");
            }

            // Zones that match none of the prefixes above render nothing.
            return Content("");

        }
 
    }
}
