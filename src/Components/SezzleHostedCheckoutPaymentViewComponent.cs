/*
 * Builds the payment-info view for Sezzle hosted checkout from the current customer's cart.
 * Licence status is checked first, then the create-order mode, and either can end the call with a
 * fixed view before any cart work. Otherwise the cart becomes a session request. It holds the line
 * items priced excluding tax, non-zero checkout attribute prices, the payment method fee, one
 * discount, shipping, tax and the order total, all in cents in the primary store currency. A fresh
 * GUID links the confirm and cancel callback URLs to that request. The returned checkout URL goes
 * into the model, and the returned UUID is saved in the session and as a per-store customer
 * attribute.
 */
using MelveVo.Plugin.Payments.SezzleHostedCheckout.Domain;
using MelveVo.Plugin.Payments.SezzleHostedCheckout.Extentions;
using MelveVo.Plugin.Payments.SezzleHostedCheckout.Models;
using MelveVo.Plugin.Payments.SezzleHostedCheckout.Payload;
using MelveVo.Plugin.Payments.SezzleHostedCheckout.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Discounts;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Tax;
using Nop.Core.Http.Extensions;
using Nop.Services.Attributes;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Orders;
using Nop.Services.Payments;
using Nop.Services.Tax;
using Nop.Web.Framework.Components;
using Nop.Web.Framework.Infrastructure.Extensions;

namespace MelveVo.Plugin.Payments.SezzleHostedCheckout.Components;

/// <summary>
/// The framework resolves this component by the name constant in SezzleHostedCheckoutDefaults, not
/// by the class name.
/// </summary>
[ViewComponent(Name = SezzleHostedCheckoutDefaults.PaymentViewComponentName)]
public class SezzleHostedCheckoutPaymentViewComponent : NopViewComponent
{
    private readonly IAddressService _addressService;
    private readonly IAttributeParser<CheckoutAttribute, CheckoutAttributeValue> _checkoutAttributeParser;
    private readonly IGenericAttributeService _genericAttributeService;
    private readonly IOrderTotalCalculationService _orderTotalCalculationService;
    private readonly IPaymentService _paymentService;
    private readonly IProductService _productService;
    private readonly IShoppingCartService _shoppingCartService;
    private readonly ITaxService _taxService;

    private readonly ILocalizationService _localizationService;
    private readonly IStoreContext _storeContext;
    private readonly IWebHelper _webHelper;
    private readonly IWorkContext _workContext;
    private readonly ILogger _logger;

    private readonly SezzleHttpClient _sezzleHttpClient;

    private readonly OrderSettings _orderSettings;
    private readonly TaxSettings _taxSettings;
    private readonly SezzleHostedCheckoutSettings _settings;
    /// <summary>
    /// Gives the licence status and the licence message, and InvokeAsync reads it before anything
    /// else.
    /// </summary>
    private readonly TestDataPlugin _licenseKey;

    private readonly ZENDATRALogger _zendatraLogger;
    /// <summary>
    /// The value is read from settings once, in the constructor, so a change to showDebugInfo
    /// affects only instances built after the change.
    /// </summary>
    private readonly bool _showDebugInfo;
    /// <summary>
    /// For example, "FraudWarningPaymentInfo" becomes PluginLog.Folder +
    /// "/Views/FraudWarningPaymentInfo.cshtml".
    /// </summary>
    protected string GetViewName(string viewname) => PluginLog.Folder + "/Views/" + viewname + ".cshtml";

    public SezzleHostedCheckoutPaymentViewComponent(
        IAddressService addressService,
        IOrderTotalCalculationService orderTotalCalculationService,
        IShoppingCartService shoppingCartService,
        IGenericAttributeService genericAttributeService,
        IAttributeParser<CheckoutAttribute, CheckoutAttributeValue> checkoutAttributeParser,
        ITaxService taxService,
        IProductService productService,
        IPaymentService paymentService,
        IWorkContext workContext,
        IStoreContext storeContext,
        IWebHelper webHelper,
        ILocalizationService localizationService,
        ILogger logger,
        SezzleHttpClient sezzleHttpClient,
        TaxSettings taxSettings,
        OrderSettings orderSettings,
        SezzleHostedCheckoutSettings sezzleHostedCheckoutSettings,
        TestDataPlugin vsn,
        ZENDATRALogger zendatraLogger
    )
    {
        _addressService = addressService;
        _orderTotalCalculationService = orderTotalCalculationService;
        _shoppingCartService = shoppingCartService;
        _genericAttributeService = genericAttributeService;
        _checkoutAttributeParser = checkoutAttributeParser;
        _taxService = taxService;
        _productService = productService;
        _paymentService = paymentService;

        _workContext = workContext;
        _storeContext = storeContext;
        _webHelper = webHelper;
        _localizationService = localizationService;
        _logger = logger;

        _sezzleHttpClient = sezzleHttpClient;

        _taxSettings = taxSettings;
        _orderSettings = orderSettings;
        _settings = sezzleHostedCheckoutSettings;
        _licenseKey = vsn;

        _showDebugInfo = _settings.showDebugInfo;
        _zendatraLogger = zendatraLogger;
    }

    /// <summary>
    /// Writes to the plugin's own logger only when debug output is on and a logger was injected,
    /// and otherwise does nothing.
    /// </summary>
    private async Task ZENDATRADebugInfoAsync(string message)
    {
        if (_showDebugInfo && _zendatraLogger != null)
            await _zendatraLogger.LogMessageAsync(message);
    }

    public async Task<IViewComponentResult> InvokeAsync()
    {
        var model = new PaymentInfoModel();

        LicenseStatus licenseStatus;
        // A failure while reading the status is logged only as debug output and treated as
        // Unregistered, which does not block the steps below.
        try
        {
            licenseStatus = await _licenseKey.GetLicenseStatusAsync();
        }
        catch (Exception ex)
        {
            await ZENDATRADebugInfoAsync("PaymentViewComponent: Error occured while get licencs status ex = " + ex.Message);
            licenseStatus = LicenseStatus.Unregistered;
        }
        // Only Expired and TrialExpired stop here. Every other status, including Unregistered,
        // BadProof and BadSerialNumber, goes on to build a session.
        if (licenseStatus == LicenseStatus.Expired || licenseStatus == LicenseStatus.TrialExpired)
        {
            model.Warnings.Add(await _licenseKey.GetMessageAboutLicenceAsync());
            return await base.ViewAsync<PaymentInfoModel>(GetViewName("LicenseInformationPaymentInfo"), model);
        }

        // In BeforePayment mode no Sezzle session is requested, and the view gets an empty model.
        if (_settings.CreateOrderMode == CreateOrderMode.BeforePayment)
        {
            return await base.ViewAsync<PaymentInfoModel>(GetViewName("FraudWarningPaymentInfo"), model);
        }

        // Only ShoppingCart-type items of the current customer in the current store are read, so
        // wishlist items are excluded.
        var cart = await _shoppingCartService.GetShoppingCartAsync(await _workContext.GetCurrentCustomerAsync(), ShoppingCartType.ShoppingCart, (await _storeContext.GetCurrentStoreAsync()).Id);
        if (!cart.Any())
        {
            model.Warnings.Add(await _localizationService.GetResourceAsync("Plugins.Payments.SezzleHostedCheckout.ShoppingCartIsEmpty"));
            return await base.ViewAsync<PaymentInfoModel>(GetViewName("LicenseInformationPaymentInfo"), model);
        }

        // The total includes the payment method additional fee. The discount amount and the
        // applied discounts are kept for the discount payload, and the other tuple parts are
        // dropped.
        var (orderTotal, orderDiscountAmount, orderAppliedDiscounts, _, _, _) = await _orderTotalCalculationService.GetShoppingCartTotalAsync(cart, usePaymentMethodAdditionalFee: true);
        // A null total is handled like an empty cart: a warning is shown and no checkout URL is
        // set.
        if (!orderTotal.HasValue)
        {
            model.Warnings.Add(await _localizationService.GetResourceAsync("Plugins.Payments.SezzleHostedCheckout.ShoppingCartIsEmpty"));
            return await base.ViewAsync<PaymentInfoModel>(GetViewName("LicenseInformationPaymentInfo"), model);
        }

        var (orderTaxTotal, _, _) = await _orderTotalCalculationService.GetTaxTotalAsync(cart);

        var (orderShippingTotal, _, _, _) = await _orderTotalCalculationService.GetShoppingCartShippingTotalAsync(cart, false);
        // A null shipping total is sent as zero cents rather than left out.
        orderShippingTotal ??= 0;

        var requiresShipping = await _shoppingCartService.ShoppingCartRequiresShippingAsync(cart);

        // A new GUID is made on each render. It serves as the ReferenceId sent to Sezzle and as
        // reference_id in both callback URLs, so every render starts a separate session.
        var orderGuid = Guid.NewGuid();
        var store = await _storeContext.GetCurrentStoreAsync();

        // Url.RouteUrl is given the current request's protocol, so the callback URLs are absolute
        // and use the same scheme as the page.
        var confirmUrl = Url.RouteUrl(SezzleHostedCheckoutDefaults.ConfirmCallbackHandlerRoute, new { reference_id = orderGuid.ToString() }, _webHelper.GetCurrentRequestProtocol());
        var cancelUrl = Url.RouteUrl(SezzleHostedCheckoutDefaults.CancelCallbackHandlerRoute, new { reference_id = orderGuid.ToString() }, _webHelper.GetCurrentRequestProtocol());

        var customer = await _workContext.GetCurrentCustomerAsync();
        // A missing address id becomes 0, and either address may then be null. The payload below
        // reads them with ?., so the customer fields can be null.
        var billingAddress = await _addressService.GetAddressByIdAsync(customer.BillingAddressId ?? 0);
        var shippingAddress = await _addressService.GetAddressByIdAsync(customer.ShippingAddressId ?? 0);

        // This one currency code is used for every amount in the request, including items, fee,
        // discount, shipping, tax and total.
        var currencyCode = await _sezzleHttpClient.GetPrimaryStoreCurrencyCodeAsync();

        var orderItems = new List<ItemPayload>();
        foreach (var item in cart)
        {
            var product = await _productService.GetProductByIdAsync(item.ProductId);
            // The unit price includes discounts and is then changed to its price excluding tax for
            // the current customer, because tax is sent on its own as TaxAmount.
            var unitPrice = (await _shoppingCartService.GetUnitPriceAsync(item, true)).unitPrice;
            var unitPriceExclTax = (await _taxService.GetProductPriceAsync(product, unitPrice, false, await _workContext.GetCurrentCustomerAsync())).price;

            orderItems.Add(new ItemPayload
            {
                Name = product.Name,
                Sku = product.Sku,
                Quantity = item.Quantity,
                Price = new PricePayload
                {
                    AmountInCents = unitPriceExclTax.ConvertToCents(),
                    Currency = currencyCode
                },
            });
        }

        //checkout attributes
        var customAttributes = await _genericAttributeService.GetAttributeAsync<string>(customer, NopCustomerDefaults.CheckoutAttributes, store.Id);
        // Parses the checkout attributes saved on the customer for this store, and the null check
        // skips the block when nothing is parsed.
        var attributeValues = _checkoutAttributeParser.ParseAttributeValues(customAttributes);
        if (attributeValues != null)
        {
            await foreach (var (attribute, values) in attributeValues)
            {
                await foreach (var attributeValue in values)
                {
                    var attributePrice = await _taxService.GetCheckoutAttributePriceAsync(attribute, attributeValue, false, customer);
                    // Zero-priced attribute values are left out. Each non-zero value becomes its
                    // own item with quantity 1 and a Sku built from the value id.
                    if (attributePrice.price != decimal.Zero)
                        orderItems.Add(new ItemPayload
                        {
                            Name = string.Format("payment_info_attribute ({0} - {1})", attributeValue.Name, attribute.Name),
                            Sku = "payment_info_attribute_" + attributeValue.Id,
                            Quantity = 1,
                            Price = new PricePayload
                            {
                                AmountInCents = attributePrice.price.ConvertToCents(),
                                Currency = currencyCode
                            }
                        });
                }
            }
        }

        //"payment method fee"
        var fee = await _paymentService.GetAdditionalHandlingFeeAsync(cart, PluginLog.SystemName);
        // The fee is taken excluding tax, like the item prices.
        var feeValue = (await _taxService.GetPaymentMethodAdditionalFeeAsync(fee, false, customer)).price;
        // The fee is rounded to 2 places before the check, so 0.004 is dropped while 0.006 rounds
        // to 0.01 and is sent as an item.
        if (Math.Round(feeValue, 2) > decimal.Zero)
        {
            orderItems.Add(new ItemPayload
            {
                Name = "PaymentFee",
                Sku = PluginLog.SystemName + "_PaymentFee",
                Quantity = 1,
                Price = new PricePayload
                {
                    AmountInCents = feeValue.ConvertToCents(),
                    Currency = currencyCode
                }
            });
        }
        //discount
        var discountItems = new List<DiscountPayload>();
        // Discounts are sent only when there is a positive amount and at least one applied
        // discount.
        if (orderDiscountAmount > decimal.Zero && orderAppliedDiscounts.Any())
        {
            foreach (var discount in orderAppliedDiscounts)
            {
                discountItems.Add(new DiscountPayload
                {
                    Name = discount.Name,
                    Amount = new PricePayload
                    {
                        AmountInCents = orderDiscountAmount.ConvertToCents(),
                        Currency = currencyCode
                    },
                });

                // Only the first applied discount is added, with its name but the whole order
                // discount amount. For example, discounts of 3.00 and 2.00 give one entry of 500
                // cents.
                break;
            }
        }

        // Intent is "AUTH" for TransactMode.Authorize and "CAPTURE" for any other mode. The order
        // description is the store name, and customer details come from the billing address only.
        var orderPayload = new ObtainSessionRequest
        {
            CheckoutCancelUrl = new CallbackPayload
            {
                Href = cancelUrl
            },
            CheckoutCompleteUrl = new CallbackPayload
            {
                Href = confirmUrl
            },
            CustomerDetails = new CustomerPayload
            {
                FirstName = billingAddress?.FirstName,
                LastName = billingAddress?.LastName,
                Email = billingAddress?.Email,
                Phone = billingAddress?.PhoneNumber,
                BillingAddress = await _sezzleHttpClient.GetAddressPayloadAsync(billingAddress),
                ShippingAddress = await _sezzleHttpClient.GetAddressPayloadAsync(shippingAddress)
            },
            OrderDetails = new OrderPayload
            {
                Intent = _settings.TransactMode == TransactMode.Authorize ? "AUTH" : "CAPTURE",
                ReferenceId = orderGuid.ToString(),
                OrderDescription = store.Name,
                RequiresShippingInfo = requiresShipping,
                Items = orderItems,
                Discounts = discountItems,
                ShippingAmount = new PricePayload
                {
                    AmountInCents = orderShippingTotal.Value.ConvertToCents(),
                    Currency = currencyCode
                },
                TaxAmount = new PricePayload
                {
                    AmountInCents = orderTaxTotal.ConvertToCents(),
                    Currency = currencyCode
                },
                OrderAmount = new PricePayload
                {
                    AmountInCents = orderTotal.Value.ConvertToCents(),
                    Currency = currencyCode
                }
            }
        };

        try
        {
            // Any exception from the session call is logged and shown as a warning, and
            // CheckoutUrl stays unset.
            var (checkoutUrl, uuid) = await _sezzleHttpClient.GetCheckoutUrlAsync(orderPayload);
            model.CheckoutUrl = checkoutUrl;
            // The terms-of-service flag comes from the order settings for the confirm page, so the
            // view can ask for it before sending the buyer on.
            model.TermsOfServiceRequired = _orderSettings.TermsOfServiceOnOrderConfirmPage;

            // The UUID is stored under the same key in two places: the HTTP session and a customer
            // generic attribute for this store.
            await HttpContext.Session.SetAsync(SezzleHostedCheckoutDefaults.OrderUUId, uuid);
            await _genericAttributeService.SaveAttributeAsync(customer, SezzleHostedCheckoutDefaults.OrderUUId, uuid, store.Id);
        }
        catch (Exception ex)
        {
            await _logger.ErrorAsync($"Sezzle Hosted Checkout: {ex.Message}", ex);
            model.Warnings.Add(await _localizationService.GetResourceAsync("Plugins.Payments.SezzleHostedCheckout.ShoppingCartIsEmpty"));
        }
        // The success and failure paths both reach this view, and the model's CheckoutUrl and
        // Warnings decide what it shows.
        return await base.ViewAsync<PaymentInfoModel>(GetViewName("LicenseInformationPaymentInfo"), model);
    }
}
