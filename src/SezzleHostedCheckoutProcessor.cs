using MelveVo.Plugin.Payments.SezzleHostedCheckout.Components;
using MelveVo.Plugin.Payments.SezzleHostedCheckout.Domain;
using MelveVo.Plugin.Payments.SezzleHostedCheckout.Extentions;
using MelveVo.Plugin.Payments.SezzleHostedCheckout.Payload;
using MelveVo.Plugin.Payments.SezzleHostedCheckout.Services;
using Microsoft.AspNetCore.Http;
using Nop.Core;
using Nop.Core.Domain.Cms;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Core.Domain.Shipping;
using Nop.Core.Domain.Stores;
using Nop.Core.Domain.Tax;
using Nop.Core.Http.Extensions;
using Nop.Core.Infrastructure;
using Nop.Services.Attributes;
using Nop.Services.Catalog;
using Nop.Services.Cms;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Customers;
using Nop.Services.Discounts;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Services.Orders;
using Nop.Services.Payments;
using Nop.Services.Plugins;
using Nop.Services.Tax;
using Nop.Web.Framework.Infrastructure;
using Nop.Web.Framework.Mvc.Routing;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;


namespace MelveVo.Plugin.Payments.SezzleHostedCheckout
{
    /// <summary>
    /// Represents method for the Sezzle Hosted Checkout provider
    /// </summary>
    public class SezzleHostedCheckoutProcessor : BasePlugin, IPaymentMethod, IWidgetPlugin
    {

        #region Fields

        private ZENDATRALogger? _logger;
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly IAddressService _addressService;        
        private readonly ILocalizationService _localizationService;
        private readonly ISettingService _settingService;
        private readonly ITaxService _taxService;
        private readonly IOrderService _orderService;
        private readonly IDiscountService _discountService;
        private readonly IProductService _productService;
        private readonly ICustomerService _customerService;
        private readonly IGenericAttributeService _genericAttributeService;
        private readonly IOrderTotalCalculationService _orderTotalCalculationService;
        private readonly IAttributeParser<CheckoutAttribute, CheckoutAttributeValue> _checkoutAttributeParser;
        private readonly IWebHelper _webHelper;
        private readonly INopUrlHelper _nopUrlHelper;
        private readonly IStoreContext _storeContext;
        private readonly SezzleHttpClient _sezzleHttpClient;
        private readonly TaxSettings _taxSettings;
        private readonly bool _useDebugInfo;
        private readonly SezzleHostedCheckoutSettings _sezzleHostedCheckoutSettings;
        #endregion

        #region Ctor
        public SezzleHostedCheckoutProcessor(IHttpContextAccessor httpContextAccessor,
            IAddressService addressService,
            ILocalizationService localizationService,
            ISettingService settingService,
            ITaxService taxService,
            IOrderService orderService,
            IDiscountService discountService,
            IProductService productService,
            ICustomerService customerService,            
            IGenericAttributeService genericAttributeService,
            IOrderTotalCalculationService orderTotalCalculationService,
            IAttributeParser<CheckoutAttribute, CheckoutAttributeValue> checkoutAttributeParser,
            IWebHelper webHelper,
            INopUrlHelper nopUrlHelper,
            IStoreContext storeContext,
            SezzleHttpClient sezzleHttpClient,
            TaxSettings taxSettings,
            SezzleHostedCheckoutSettings sezzleHostedCheckoutSettings,
            ZENDATRALogger zendatraLogger
            )
        {
            _httpContextAccessor = httpContextAccessor;
            _addressService = addressService;
            _localizationService = localizationService;
            _settingService = settingService;
            _taxService = taxService;
            _orderService = orderService;
            _discountService = discountService;
            _productService = productService;
            _customerService = customerService;
            _genericAttributeService = genericAttributeService;
            _orderTotalCalculationService = orderTotalCalculationService;
            _checkoutAttributeParser = checkoutAttributeParser;
            _webHelper = webHelper;
            _nopUrlHelper = nopUrlHelper;
            _storeContext = storeContext;
            _sezzleHttpClient = sezzleHttpClient;
            _taxSettings = taxSettings;
            _sezzleHostedCheckoutSettings = sezzleHostedCheckoutSettings;
            _useDebugInfo = _sezzleHostedCheckoutSettings.showDebugInfo;
            _logger = zendatraLogger;

        }
        #endregion

        #region Utilities

        /// <summary>
        /// Log a  message if logging is enabled for it.
        /// </summary>
        /// <param name="message">Message to log.</param>
        public async Task LogMessageAsync(string message)
        {
            if ((_useDebugInfo) && _logger != null)
            {
                await _logger.LogMessageAsync(message);
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Process a payment
        /// </summary>
        /// <param name="processPaymentRequest">Payment info required for an order processing</param>
        /// <returns>
        /// A task that represents the asynchronous operation
        /// The task result contains the process payment result
        /// </returns>
        public Task<ProcessPaymentResult> ProcessPaymentAsync(ProcessPaymentRequest processPaymentRequest)
        {
            var result = new ProcessPaymentResult
            {
                NewPaymentStatus = PaymentStatus.Pending
            };

            return Task.FromResult(result);
        }

        /// <summary>
        /// Post process payment (used by payment gateways that require redirecting to a third-party URL)
        /// </summary>
        /// <param name="postProcessPaymentRequest">Payment info required for an order processing</param>
        /// <returns>
        /// A task that represents the asynchronous operation
        /// </returns>
        public async Task PostProcessPaymentAsync(PostProcessPaymentRequest postProcessPaymentRequest)
        {
            if (_sezzleHostedCheckoutSettings.CreateOrderMode == CreateOrderMode.AfterPayment)
            {
                return;
            }
            var order = postProcessPaymentRequest.Order;

            var store = await _storeContext.GetCurrentStoreAsync();
            //Configure callback URLs
            var confirmUrl = _nopUrlHelper.RouteUrl(SezzleHostedCheckoutDefaults.ConfirmCallbackHandlerRoute, new { reference_id = $"{order.OrderGuid}" }, _webHelper.GetCurrentRequestProtocol());
            var cancelUrl = _nopUrlHelper.RouteUrl(SezzleHostedCheckoutDefaults.CancelCallbackHandlerRoute, new { reference_id = $"{order.OrderGuid}" }, _webHelper.GetCurrentRequestProtocol());

            //Get order items and convert to Sezzle format
            var customer = await _customerService.GetCustomerByIdAsync(order.CustomerId);
            var billingAddress = await _addressService.GetAddressByIdAsync(order.BillingAddressId);
            var shippingAddress = await _addressService.GetAddressByIdAsync(order.ShippingAddressId ?? 0);

            var currencyCode = await _sezzleHttpClient.GetPrimaryStoreCurrencyCodeAsync();
            var orderItems = new List<ItemPayload>();
            var items = await _orderService.GetOrderItemsAsync(order.Id);
            foreach (var item in items)
            {
                var unitPrice = item.UnitPriceExclTax;

                var product = await _productService.GetProductByIdAsync(item.ProductId);

                orderItems.Add(new ItemPayload
                {
                    Name = product.Name,
                    Sku = product.Sku,
                    Quantity = item.Quantity,
                    Price = new PricePayload
                    {
                        AmountInCents = unitPrice.ConvertToCents(),
                        Currency = currencyCode
                    }
                });
            }

            // Add checkout attributes to order
            var checkoutAttributeValues = _checkoutAttributeParser.ParseAttributeValues(order.CheckoutAttributesXml);
            await foreach (var (checkoutAttribute, attributeValues) in checkoutAttributeValues)
            {
                await foreach (var attributeValue in attributeValues)
                {
                    var checkedAttributePrice = (await _taxService.GetCheckoutAttributePriceAsync(checkoutAttribute, attributeValue, false, customer)).price;

                    if (checkedAttributePrice == decimal.Zero)
                        continue;


                    orderItems.Add(new ItemPayload()
                    {
                        Name = $"{attributeValue.Name} ({checkoutAttribute.Name})",
                        Sku = $"{nameof(attributeValue)}_{attributeValue.Id}",
                        Quantity = 1,
                        Price = new PricePayload()
                        {
                            AmountInCents = checkedAttributePrice.ConvertToCents(),
                            Currency = currencyCode
                        }
                    });
                }
            }

            //Add payment method fee
            if (Math.Round(order.PaymentMethodAdditionalFeeExclTax, 2) > decimal.Zero)
            {
                orderItems.Add(new ItemPayload
                {
                    Name = "Additional Payment Method Fee",
                    Sku = "PaymentMethodAdditionalFee",
                    Quantity = 1,
                    Price = new PricePayload
                    {
                        AmountInCents = order.PaymentMethodAdditionalFeeExclTax.ConvertToCents(),
                        Currency = currencyCode
                    }
                });
            }


            //Add discounts 
            var discountItems = new List<DiscountPayload>();
            var discountUsageHistory = await _discountService.GetAllDiscountUsageHistoryAsync(orderId: order.Id);
            if (order.OrderDiscount > decimal.Zero && discountUsageHistory.Any())
            {
                foreach (var discountHistory in discountUsageHistory)
                {
                    var discount = await _discountService.GetDiscountByIdAsync(discountHistory.DiscountId);
                    if (discount is not null)
                    {
                        discountItems.Add(new DiscountPayload
                        {
                            Name = discount.Name,
                            Amount = new PricePayload
                            {
                                AmountInCents = order.OrderDiscount.ConvertToCents(),
                                Currency = currencyCode
                            }
                        });

                        break;
                    }
                }
            }

            //Get a checkout URL
            var sessionRequest = new ObtainSessionRequest()
            {
                CheckoutCancelUrl = new CallbackPayload()
                {
                    Href = cancelUrl
                },
                CheckoutCompleteUrl = new CallbackPayload()
                {
                    Href = confirmUrl
                },
                CustomerDetails = new CustomerPayload()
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
                    Intent = _sezzleHostedCheckoutSettings.TransactMode == TransactMode.Authorize ? "AUTH" : "CAPTURE",
                    ReferenceId = $"{order.OrderGuid}",
                    OrderDescription = store.Name,
                    RequiresShippingInfo = order.ShippingStatus != ShippingStatus.ShippingNotRequired,
                    Items = orderItems,
                    Discounts = discountItems,
                    ShippingAmount = new PricePayload()
                    {
                        AmountInCents = postProcessPaymentRequest.Order.OrderShippingExclTax.ConvertToCents(),
                        Currency = currencyCode
                    },
                    TaxAmount = new PricePayload()
                    {
                        AmountInCents = postProcessPaymentRequest.Order.OrderTax.ConvertToCents(),
                        Currency = currencyCode
                    },
                    OrderAmount = new PricePayload()
                    {
                        AmountInCents = postProcessPaymentRequest.Order.OrderTotal.ConvertToCents(),
                        Currency = currencyCode
                    }
                }
            };
            (var checkoutUrl, var uuid) = await _sezzleHttpClient.GetCheckoutUrlAsync(sessionRequest);

            var httpContext = _httpContextAccessor.HttpContext;
            if (httpContext is not null)
            {
                await httpContext.Session.SetAsync(SezzleHostedCheckoutDefaults.OrderUUId, uuid);
            }

            await _genericAttributeService.SaveAttributeAsync(customer, SezzleHostedCheckoutDefaults.OrderUUId, uuid, store.Id);
            httpContext?.Response.Redirect(checkoutUrl);
        }

        /// <summary>
        /// Returns a value indicating whether payment method should be hidden during checkout
        /// </summary>
        /// <param name="cart">Shoping cart</param>
        /// <returns>
        /// A task that represents the asynchronous operation
        /// The task result contains true - hide; false - display.
        /// </returns>
        public async Task<bool> HidePaymentMethodAsync(IList<ShoppingCartItem> cart)
        {
            if (_sezzleHostedCheckoutSettings.MinimumSubTotalAmount > 0)
            {
                var shoppingCartSubTotal = (await _orderTotalCalculationService.GetShoppingCartTotalAsync(cart)).shoppingCartTotal;
                if (shoppingCartSubTotal.HasValue && shoppingCartSubTotal.Value < _sezzleHostedCheckoutSettings.MinimumSubTotalAmount)
                {
                    return true;
                }
            }

            return false;
        }


        /// <summary>
        /// Gets total additional fee
        /// </summary>
        /// <param name="cart">Shoping cart</param>
        /// <returns>
        /// A task that represents the asynchronous operation
        /// The task result contains the additional fee
        /// </returns>
        public async Task<decimal> GetAdditionalHandlingFeeAsync(IList<ShoppingCartItem> cart)
        {
            return await _orderTotalCalculationService.CalculatePaymentAdditionalFeeAsync(cart,
                _sezzleHostedCheckoutSettings.AdditionalFee, _sezzleHostedCheckoutSettings.AdditionalFeePercentage);
        }

        /// <summary>
        /// Captures payment
        /// </summary>
        /// <param name="capturePaymentRequest">Capture payment request</param>
        /// <returns>
        /// A task that represents the asynchronous operation
        /// The task result contains the capture payment result
        /// </returns>
        public async Task<CapturePaymentResult> CaptureAsync(CapturePaymentRequest capturePaymentRequest)
        {
            var result = new CapturePaymentResult();
            var order = capturePaymentRequest.Order;
            var settings = await _settingService.LoadSettingAsync<SezzleHostedCheckoutSettings>(order.StoreId);
            try
            {
                if (await _sezzleHttpClient.CapturePaymentAsync(settings, capturePaymentRequest))
                {
                    result.CaptureTransactionId = order.AuthorizationTransactionId;
                    result.NewPaymentStatus = PaymentStatus.Paid;
                }
                else
                {
                    //error
                    throw new NopException(
                        "Error during capture the transaction.");
                }

            }
            catch (Exception exc)
            {
                result.AddError(exc.InnerException != null ? exc.InnerException.Message : exc.Message);
            }

            return result;
        }

        /// <summary>
        /// Refunds a payment
        /// </summary>
        /// <param name="refundPaymentRequest">Request</param>
        /// <returns>
        /// A task that represents the asynchronous operation
        /// The task result contains the result
        /// </returns>
        public async Task<RefundPaymentResult> RefundAsync(RefundPaymentRequest refundPaymentRequest)
        {
            var result = new RefundPaymentResult();

            var order = refundPaymentRequest.Order;
            var settings = await _settingService.LoadSettingAsync<SezzleHostedCheckoutSettings>(order.StoreId);
            try
            {
                if (await _sezzleHttpClient.RefundPaymentAsync(settings, refundPaymentRequest))
                {
                    result.NewPaymentStatus = refundPaymentRequest.IsPartialRefund
                        ? PaymentStatus.PartiallyRefunded
                        : PaymentStatus.Refunded;
                    if (order.OrderTotal == order.RefundedAmount + refundPaymentRequest.AmountToRefund)
                    {
                        result.NewPaymentStatus = PaymentStatus.Refunded;
                    }

                }
                else
                {
                    //error
                    throw new NopException(
                        "Error during refund the transaction.");
                }

            }
            catch (Exception exc)
            {
                result.AddError(exc.InnerException != null ? exc.InnerException.Message : exc.Message);
            }

            return result;
        }

        /// <summary>
        /// Voids a payment
        /// </summary>
        /// <param name="voidPaymentRequest">Request</param>
        /// <returns>
        /// A task that represents the asynchronous operation
        /// The task result contains the result
        /// </returns>
        public async Task<VoidPaymentResult> VoidAsync(VoidPaymentRequest voidPaymentRequest)
        {
            var result = new VoidPaymentResult();

            var order = voidPaymentRequest.Order;
            var settings = await _settingService.LoadSettingAsync<SezzleHostedCheckoutSettings>(order.StoreId);
            try
            {
                if (await _sezzleHttpClient.VoidPaymentAsync(settings, voidPaymentRequest))
                {
                    result.NewPaymentStatus = PaymentStatus.Voided;
                }
                else
                {
                    //error
                    throw new NopException(
                        "Error during void the transaction.");
                }

            }
            catch (Exception exc)
            {
                result.AddError(exc.InnerException != null ? exc.InnerException.Message : exc.Message);
            }

            return result;
        }

        /// <summary>
        /// Process recurring payment
        /// </summary>
        /// <param name="processPaymentRequest">Payment info required for an order processing</param>
        /// <returns>
        /// A task that represents the asynchronous operation
        /// The task result contains the process payment result
        /// </returns>
        public Task<ProcessPaymentResult> ProcessRecurringPaymentAsync(ProcessPaymentRequest processPaymentRequest)
        {
            return Task.FromResult(new ProcessPaymentResult { Errors = new[] { "Recurring payment not supported" } });
        }

        /// <summary>
        /// Cancels a recurring payment
        /// </summary>
        /// <param name="cancelPaymentRequest">Request</param>
        /// <returns>
        /// A task that represents the asynchronous operation
        /// The task result contains the result
        /// </returns>
        public Task<CancelRecurringPaymentResult> CancelRecurringPaymentAsync(CancelRecurringPaymentRequest cancelPaymentRequest)
        {
            return Task.FromResult(new CancelRecurringPaymentResult { Errors = new[] { "Recurring payment not supported" } });
        }

        /// <summary>
        /// Gets a value indicating whether customers can complete a payment after order is placed but not completed (for redirection payment methods)
        /// </summary>
        /// <param name="order">Order</param>
        /// <returns>
        /// A task that represents the asynchronous operation
        /// The task result contains the result
        /// </returns>
        public async Task<bool> CanRePostProcessPaymentAsync(Order order)
        {
            if (order is null)
                throw new ArgumentNullException(nameof(order));

            var settings = await _settingService.LoadSettingAsync<SezzleHostedCheckoutSettings>(order.StoreId);
            if (settings.CreateOrderMode == CreateOrderMode.BeforePayment)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Validate payment form
        /// </summary>
        /// <param name="form">The parsed form values</param>
        /// <returns>
        /// A task that represents the asynchronous operation
        /// The task result contains the list of validating errors
        /// </returns>
        public Task<IList<string>> ValidatePaymentFormAsync(IFormCollection form)
        {
            var warnings = new List<string>();

            return Task.FromResult<IList<string>>(warnings);
        }

        /// <summary>
        /// Get payment information
        /// </summary>
        /// <param name="form">The parsed form values</param>
        /// <returns>
        /// A task that represents the asynchronous operation
        /// The task result contains the payment info holder
        /// </returns>
        public Task<ProcessPaymentRequest> GetPaymentInfoAsync(IFormCollection form)
        {
            var paymentInfo = new ProcessPaymentRequest();

            return Task.FromResult(paymentInfo);
        }

        /// <summary>
        /// Gets a configuration page URL
        /// </summary>
        public override string GetConfigurationPageUrl()
        {
            return $"{_webHelper.GetStoreLocation()}Admin/SezzleHostedCheckoutSettings/Configure";
        }

        /// <summary>
        /// Gets a type of a view component for displaying plugin in public store
        /// </summary>
        /// <returns>View component type</returns>
        public Type GetPublicViewComponent()
        {
            return typeof(SezzleHostedCheckoutPaymentViewComponent);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets a value indicating whether capture is supported
        /// </summary>
        public bool SupportCapture => true;

        /// <summary>
        /// Gets a value indicating whether partial refund is supported
        /// </summary>
        public bool SupportPartiallyRefund => true;

        /// <summary>
        /// Gets a value indicating whether refund is supported
        /// </summary>
        public bool SupportRefund => true;

        /// <summary>
        /// Gets a value indicating whether void is supported
        /// </summary>
        public bool SupportVoid => true;

        /// <summary>
        /// Gets a recurring payment type of payment method
        /// </summary>
        public RecurringPaymentType RecurringPaymentType => RecurringPaymentType.NotSupported;

        /// <summary>
        /// Gets a payment method type
        /// </summary>
        public PaymentMethodType PaymentMethodType =>
            _sezzleHostedCheckoutSettings.CreateOrderMode == CreateOrderMode.AfterPayment
                ? PaymentMethodType.Redirection
                : PaymentMethodType.Standard;

        /// <summary>
        /// Gets a value indicating whether we should display a payment information page for this plugin
        /// </summary>
        public bool SkipPaymentInfo =>
            _sezzleHostedCheckoutSettings.CreateOrderMode == CreateOrderMode.AfterPayment &&
            _sezzleHostedCheckoutSettings.SkipPaymentInfo;

        /// <summary>
        /// Gets a payment method description that will be displayed on checkout pages in the public store
        /// </summary>
        /// <returns>
        /// A task that represents the asynchronous operation
        /// The task result contains the payment method description
        /// </returns>
        public async Task<string> GetPaymentMethodDescriptionAsync()
        {
            return await _localizationService.GetResourceAsync("Plugins.Payments.SezzleHostedCheckout.PaymentMethodDescription");
        }
        #endregion

        #region Widget

        /// <summary>
        /// Gets a list of widget zones where this widget should be rendered
        /// </summary>
        /// <returns>
        /// A task that represents the asynchronous operation
        /// The task result contains a list of zone names
        /// </returns>
        public Task<IList<string>> GetWidgetZonesAsync()
        {
            var widgetZones = new List<string>();
            if (_sezzleHostedCheckoutSettings.EnableOnShoppingCart ||
                _sezzleHostedCheckoutSettings.EnableOnProductDetailsPage ||
                _sezzleHostedCheckoutSettings.EnableOnProductBox
                )
            {
                if (!string.IsNullOrWhiteSpace(_sezzleHostedCheckoutSettings.MerchantId))
                    widgetZones.Add(PublicWidgetZones.ContentBefore);
            }
            if (_sezzleHostedCheckoutSettings.EnableOnShoppingCart &&
                !string.IsNullOrWhiteSpace(_sezzleHostedCheckoutSettings.WidgetZoneShoppingCart))
                widgetZones.Add(_sezzleHostedCheckoutSettings.WidgetZoneShoppingCart);
            if (_sezzleHostedCheckoutSettings.EnableOnProductDetailsPage &&
                !string.IsNullOrWhiteSpace(_sezzleHostedCheckoutSettings.WidgetProductDetailsPage))
                widgetZones.Add(_sezzleHostedCheckoutSettings.WidgetProductDetailsPage);
            if (_sezzleHostedCheckoutSettings.EnableOnProductBox &&
                !string.IsNullOrWhiteSpace(_sezzleHostedCheckoutSettings.WidgetProductBox))
                widgetZones.Add(_sezzleHostedCheckoutSettings.WidgetProductBox);

            return Task.FromResult<IList<string>>(widgetZones);
        }

        /// <summary>
        /// Gets a type of a view component for display widget
        /// </summary>
        /// <returns>View component type</returns>
        public Type GetWidgetViewComponent(string widgetZone)
        {
            return typeof(SezzleHostedCheckoutLibraryViewComponent);
        }

        public bool HideInWidgetList => true;

        #endregion

        #region Install / uninstall


        /// <summary>
        /// Install the plugin
        /// </summary>
        /// <returns>A task that represents the asynchronous operation</returns>
        public override async Task InstallAsync()
        {
            //settings
            await InstallLocaleResources.InstallAsync();
            await _settingService.SaveSettingAsync(new SezzleHostedCheckoutSettings
            {
                CountryAPIMode = Domain.CountryAPIMode.USA_CA,
                CreateOrderMode = Domain.CreateOrderMode.AfterPayment,
                TransactMode = Domain.TransactMode.AuthorizeAndCapture,
                SerialNumber = "",
                showDebugInfo = false,
                SkipPaymentInfo = false

            });

            var paymentSettings = EngineContext.Current.Resolve<PaymentSettings>();
            if (!paymentSettings.ActivePaymentMethodSystemNames.Contains(this.PluginDescriptor.SystemName))
            {
                paymentSettings.ActivePaymentMethodSystemNames.Add(this.PluginDescriptor.SystemName);
                await _settingService.SaveSettingAsync(paymentSettings);
            }

            var widgetSettings = EngineContext.Current.Resolve<WidgetSettings>();
            if (!widgetSettings.ActiveWidgetSystemNames.Contains(this.PluginDescriptor.SystemName))
            {
                widgetSettings.ActiveWidgetSystemNames.Add(this.PluginDescriptor.SystemName);
                await _settingService.SaveSettingAsync(widgetSettings);
            }

            await base.InstallAsync();
        }

        /// <summary>
        /// Uninstall the plugin
        /// </summary>
        /// <returns>A task that represents the asynchronous operation</returns>
        public override async Task UninstallAsync()
        {
            await InstallLocaleResources.UnInstallAsync("Plugins.Payments.SezzleHostedCheckout");
            // settings
            await _settingService.DeleteSettingAsync<SezzleHostedCheckoutSettings>();


            var paymentSettings = EngineContext.Current.Resolve<PaymentSettings>();
            if (paymentSettings.ActivePaymentMethodSystemNames.Contains(this.PluginDescriptor.SystemName))
            {
                paymentSettings.ActivePaymentMethodSystemNames.Remove(this.PluginDescriptor.SystemName);
                await _settingService.SaveSettingAsync(paymentSettings);
            }

            var widgetSettings = EngineContext.Current.Resolve<WidgetSettings>();
            if (widgetSettings.ActiveWidgetSystemNames.Contains(this.PluginDescriptor.SystemName))
            {
                widgetSettings.ActiveWidgetSystemNames.Remove(this.PluginDescriptor.SystemName);
                await _settingService.SaveSettingAsync(widgetSettings);
            }

            await base.UninstallAsync();
        }

        #endregion


    }
}
