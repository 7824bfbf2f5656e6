/*
 * Finishes a Sezzle hosted checkout when the shopper returns, and cancels the order when the
 * shopper backs out. ConfirmCallbackHandler checks that the plugin is active and that the
 * reference id is a GUID, then runs CoreConfirmCallbackHandler under a lock chosen by customer.
 * That core step finds the Sezzle order UUID, first in the session and then in a customer
 * attribute, and fetches the Sezzle order with retries. It checks the order's reference, expiry,
 * approval and amount. It then marks an existing nopCommerce order as paid or places a new one
 * from the cart. Every failure goes through HandleErrorAsync, which logs it and renders the
 * plugin's error view. ClearSezzleSessionSelectionAsync removes the stored UUID once an order is
 * settled or cancelled.
 */
using System.Globalization;
using System.Text;
using MelveVo.Plugin.Payments.SezzleHostedCheckout.Domain;
using MelveVo.Plugin.Payments.SezzleHostedCheckout.Extentions;
using MelveVo.Plugin.Payments.SezzleHostedCheckout.Helpers;
using MelveVo.Plugin.Payments.SezzleHostedCheckout.Infrastructure;
using MelveVo.Plugin.Payments.SezzleHostedCheckout.Models;
using MelveVo.Plugin.Payments.SezzleHostedCheckout.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Core.Domain.Stores;
using Nop.Core.Http.Extensions;
using Nop.Services.Common;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Orders;
using Nop.Services.Payments;
using Nop.Web.Framework.Controllers;
using MelveVo.Plugin.Payments.SezzleHostedCheckout.Payload;
using System;

namespace MelveVo.Plugin.Payments.SezzleHostedCheckout.Controllers
{
    public class SezzleHostedCheckoutPaymentController : BasePaymentController
    {
        #region Fields

        private readonly ILocalizationService _localizationService;
        private readonly IGenericAttributeService _genericAttributeService;
        private readonly IStoreContext _storeContext;
        private readonly IPaymentPluginManager _paymentPluginManager;
        private readonly IOrderService _orderService;
        private readonly IOrderProcessingService _orderProcessingService;
        private readonly IOrderTotalCalculationService _orderTotalCalculationService;
        private readonly IShoppingCartService _shoppingCartService;
        private readonly IWorkContext _workContext;
        private readonly IWebHelper _webHelper;
        private readonly ILogger _logger;
        private readonly SezzleHttpClient _httpClient;
        private readonly SezzleHostedCheckoutSettings _sezzleHostedCheckoutSettings;
        /// <summary>
        /// Copied from the settings in the constructor. It gates all optional debug logging through
        /// the ZENDATRALogger.
        /// </summary>
        private bool _showDebugInfo;
        private readonly ZENDATRALogger _zendatraLogger;

        #endregion

        #region Ctor

        public SezzleHostedCheckoutPaymentController(ILocalizationService localizationService,
            IGenericAttributeService genericAttributeService,
            IStoreContext storeContext,
            IPaymentPluginManager paymentPluginManager,
            IOrderService orderService,
            IOrderProcessingService orderProcessingService,
            IOrderTotalCalculationService orderTotalCalculationService,
            IShoppingCartService shoppingCartService,
            IWorkContext workContext,
            IWebHelper webHelper,
            ILogger logger,
            SezzleHttpClient sezzleHttpClient,
            SezzleHostedCheckoutSettings sezzleHostedCheckoutSettings,
            ZENDATRALogger zendatraLogger)
        {
            _localizationService = localizationService;
            _genericAttributeService = genericAttributeService;
            _storeContext = storeContext;
            _paymentPluginManager = paymentPluginManager;
            _orderService = orderService;
            _orderProcessingService = orderProcessingService;
            _orderTotalCalculationService = orderTotalCalculationService;
            _shoppingCartService = shoppingCartService;
            _workContext = workContext;
            _webHelper = webHelper;
            _logger = logger;
            _httpClient = sezzleHttpClient;
            _sezzleHostedCheckoutSettings = sezzleHostedCheckoutSettings;
            // The value is read once here, so every debug check in this instance uses what the
            // settings held when the controller was built.
            _showDebugInfo = _sezzleHostedCheckoutSettings.showDebugInfo;
            _zendatraLogger = zendatraLogger;
        }

        #endregion

        #region Utilities

        /// <summary>
        /// Writes only when debug output is on and a ZENDATRALogger was injected. Most callers also
        /// test _showDebugInfo first, so the message string is not built when debugging is off.
        /// </summary>
        private async Task LogDebugInfoAsync(string message)
        {
            if (_showDebugInfo && _zendatraLogger != null)
            {
                await _zendatraLogger.LogMessageAsync(message);
            }
        }

        /// <summary>
        /// The array is static, so these 64 single-slot semaphores are shared by every request in
        /// the process. ConfirmCallbackHandler picks one by customer id modulo 64. For example,
        /// customer 130 uses slot 2, and customer 194 shares that slot. Two confirm callbacks for
        /// the same customer therefore run one after the other, never at the same time.
        /// </summary>
        private static readonly SemaphoreSlim[] ConfirmOrderLocks = Enumerable.Range(0, 64)
            .Select(_ => new SemaphoreSlim(1, 1))
            .ToArray();

        /// <summary>
        /// Shows message to the shopper, while logDetails (which defaults to message) goes to the
        /// logs. When enableNopCommerceLog is true and no exception is given, one is built from
        /// logDetails so the nopCommerce error entry always carries an exception. The result is the
        /// error view with message as its only warning.
        /// </summary>
        private async Task<IActionResult> HandleErrorAsync(string message, Exception? exception = null, bool enableNopCommerceLog = true, string? logDetails = null)
        {
            logDetails ??= message;

            if (_showDebugInfo)
            {
                await LogDebugInfoAsync($"{PluginLog.PluginSystemName} : {logDetails}");
            }

            var resultModel = new ErrorMessageModel();
            resultModel.Warnings.Add(message);

            if (enableNopCommerceLog)
            {
                exception ??= new Exception(logDetails);
                await _logger.ErrorAsync($"{PluginLog.NopCommerceMessagePrefix} {logDetails}", exception);
            }

            var viewPath = await ResolveViewPathHelper.GetViewPathAsync(PluginLayout.SezzleError_ViewPath);

            return View(viewPath, resultModel);
        }

        /// <summary>
        /// Returns false with a message when the authorization has no expiration string, or when
        /// the current UTC time is later than expirationDate. An expiry exactly equal to now still
        /// passes. The missing-expiration check comes first, so the DateTime.MinValue the caller
        /// passes for an empty string is never compared.
        /// </summary>
        private (bool IsValid, string ErrorMessage) ValidateOrderAuthorization(ObtainOrderResponse sezzleOrder, DateTime expirationDate)
        {
            var validationErrorMessage = string.Empty;

            if (string.IsNullOrEmpty(sezzleOrder.Authorization?.Expiration))
            {
                validationErrorMessage = $"{PluginLog.PluginName} : Order missing authorization!";
                return (false, validationErrorMessage);
            }

            if (DateTime.UtcNow.CompareTo(expirationDate) > 0)
            {
                validationErrorMessage = $"{PluginLog.PluginName} : Order expired!";
                return (false, validationErrorMessage);
            }

            return (true, validationErrorMessage);
        }

        private string CreateNopItemName(string description)
        {
            return $"{PluginLog.PluginName} (Sezzle : {description})";
        }

        /// <summary>
        /// Writes a private order note with the Sezzle reference, UUID, approval flag and amount.
        /// The amount is converted from cents, so 12345 prints as 123.45 and a missing amount
        /// prints 0. Authorization is dereferenced directly; both callers reach this only after
        /// confirming it is not null.
        /// </summary>
        private async Task AddOrderNoteAsync(Order order, ObtainOrderResponse sezzleOrder)
        {
            var note = new StringBuilder();
            note.AppendLine($"{PluginLog.PluginName} payment detailed information:");
            note.AppendLine($"{PluginLog.PluginName} ReferenceId: " + sezzleOrder.ReferenceId);
            note.AppendLine($"{PluginLog.PluginName} Uuid: " + sezzleOrder.Uuid);
            note.AppendLine($"{PluginLog.PluginName} Approved: " + sezzleOrder.Authorization.Approved);
            note.AppendLine($"{PluginLog.PluginName} Amount: " + ((decimal)(sezzleOrder.Authorization.AuthorizationAmount?.AmountInCents ?? 0) / 100));

            await _orderService.InsertOrderNoteAsync(new OrderNote
            {
                OrderId = order.Id,
                Note = note.ToString(),
                DisplayToCustomer = false,
                CreatedOnUtc = DateTime.UtcNow
            });
        }

        /// <summary>
        /// Mark order as paid (AUTHORIZE or CAPTURE based on transaction mode)
        /// </summary>
        private async Task MarkOrderAsPaidAsync(Order order, ObtainOrderResponse sezzleOrder)
        {
            // Nothing is stored or changed when nopCommerce's order processing says the order
            // cannot be marked as paid.
            if (!_orderProcessingService.CanMarkOrderAsPaid(order))
                return;

            // In Authorize mode the Sezzle UUID becomes the authorization transaction id and the
            // order is marked authorized. In every other mode the UUID becomes the capture
            // transaction id and the order is marked paid. In both branches the order is saved
            // before its status changes, so the id is persisted.
            if (_sezzleHostedCheckoutSettings.TransactMode == TransactMode.Authorize)
            {
                order.AuthorizationTransactionId = sezzleOrder.Uuid;
                await _orderService.UpdateOrderAsync(order);
                await _orderProcessingService.MarkAsAuthorizedAsync(order);
            }
            else
            {
                order.CaptureTransactionId = sezzleOrder.Uuid;
                await _orderService.UpdateOrderAsync(order);
                await _orderProcessingService.MarkOrderAsPaidAsync(order);
            }
        }

        #endregion

        /// <summary>
        /// The shopper is redirected here after approving the payment at Sezzle. An inactive or
        /// missing plugin throws a NopException instead of showing the error view. The cheap input
        /// checks run before the lock is taken.
        /// </summary>
        public async Task<IActionResult> ConfirmCallbackHandler(string reference_id)
        {
            var processor = await _paymentPluginManager.LoadPluginBySystemNameAsync(PluginLog.SystemName) as SezzleHostedCheckoutProcessor;

            if (processor == null || !_paymentPluginManager.IsPluginActive(processor))
            {
                throw new NopException($"{PluginLog.PluginName} Payment module is not active.");
            }

            if (_showDebugInfo)
            {
                await LogDebugInfoAsync($"Orders/ConfirmCallbackHandler () have been invoked. reference_id: {reference_id}");
            }

            // Basic validation
            if (string.IsNullOrWhiteSpace(reference_id))
            {
                // An empty reference is shown to the shopper but not written to the nopCommerce
                // log, because the third argument is false. The same applies to the bad-GUID case
                // below.
                var messageNullOrEmptyErrorResource = await _localizationService.GetResourceAsync(PluginLocalizeResource.SezzleErrorMessage_OrderIdNullOrEmtpy);
                return await HandleErrorAsync(messageNullOrEmptyErrorResource, null, false);
            }

            // Validate GUID format
            if (!Guid.TryParse(reference_id, out Guid orderNumberGuid))
            {
                var guidErrorFormat = await _localizationService.GetResourceAsync(PluginLocalizeResource.SezzleErrorMessage_OrderIdInvalidFormat);
                var messageGuidInvalidFormat = string.Format(guidErrorFormat, reference_id);
                return await HandleErrorAsync(messageGuidInvalidFormat, null, false);
            }

            var customer = await _workContext.GetCurrentCustomerAsync();
            // The slot is the customer id modulo the array length. For example, customer 70 with
            // 64 locks uses slot 6.
            var confirmLock = ConfirmOrderLocks[customer.Id % ConfirmOrderLocks.Length];

            // The wait has no timeout. Release sits in finally, so an exception thrown from the
            // core handler still frees the slot for the customer's next callback.
            await confirmLock.WaitAsync();
            try
            {
                return await CoreConfirmCallbackHandler(reference_id, orderNumberGuid, customer);
            }
            finally
            {
                confirmLock.Release();
            }
        }

        /// <summary>
        /// Runs only while the caller holds this customer's lock. A null order here means no
        /// nopCommerce order has that GUID yet. That case continues to the order-placement branch
        /// further down.
        /// </summary>
        private async Task<IActionResult> CoreConfirmCallbackHandler(string reference_id, Guid orderNumberGuid, Customer customer)
        {

            var store = await _storeContext.GetCurrentStoreAsync();

            var genericErrorMessage = await _localizationService.GetResourceAsync(PluginLocalizeResource.SezzleErrorMessage_GenericError);

            // Verify that Order exists and belongs to the current customer
            var order = await _orderService.GetOrderByGuidAsync(orderNumberGuid);

            // An order that belongs to another customer or uses another payment method gets the
            // same not-found message as a missing order. An order no longer Pending goes straight
            // to the completion page, so a repeated callback after payment changes nothing.
            if (order != null)
            {
                if (order.CustomerId != customer.Id || !string.Equals(order.PaymentMethodSystemName, PluginLog.SystemName, StringComparison.OrdinalIgnoreCase))
                {
                    var messageOrderNotFound = string.Format(
                        await _localizationService.GetResourceAsync(PluginLocalizeResource.SezzleErrorMessage_OrderNotFound),
                        reference_id);
                    return await HandleErrorAsync(messageOrderNotFound, null, false);
                }

                if (order.PaymentStatus != PaymentStatus.Pending)
                {
                    return RedirectToRoute(PluginRoutes.CheckoutComplete, new { orderId = order.Id });
                }
            }

            // Obtain Order UUID from Sezzle
            var orderUUId = await HttpContext.Session.GetAsync<string>(SezzleHostedCheckoutDefaults.OrderUUId);
            // The session value wins. The customer attribute for this store is the fallback when
            // the session has no UUID, for example after the session has been lost.
            if (string.IsNullOrWhiteSpace(orderUUId))
            {
                orderUUId = await _genericAttributeService.GetAttributeAsync<string>(customer, SezzleHostedCheckoutDefaults.OrderUUId, store.Id);
            }

            if (_showDebugInfo)
            {
                await LogDebugInfoAsync($"Orders/ConfirmCallbackHandler () current order UUID. value: {orderUUId}");
            }

            if (string.IsNullOrWhiteSpace(orderUUId))
            {
                var messageOrderNotFound = string.Format(
                    await _localizationService.GetResourceAsync(PluginLocalizeResource.SezzleErrorMessage_OrderNotFound),
                    reference_id);
                return await HandleErrorAsync(messageOrderNotFound, null, false);
            }


            ObtainOrderResponse sezzleOrder = null;
            var attempt = 0;
            try
            {
                sezzleOrder = await _httpClient.GetOrderFromSezzleAsync(orderUUId);

                // After the first fetch, up to three retries follow, each one second apart, until
                // the response carries an authorization. For example, if every response lacks it,
                // there are four fetches and three seconds of delay, the loop ends with attempt at
                // 3, and the last response is never checked inside the loop. An exception from any
                // fetch ends the request with the generic error.
                for (; attempt < 3; attempt++)
                {
                    if (sezzleOrder != null && sezzleOrder.Authorization != null)
                        break;

                    await Task.Delay(1000);
                    sezzleOrder = await _httpClient.GetOrderFromSezzleAsync(orderUUId);
                }
            }
            catch (Exception ex)
            {
                return await HandleErrorAsync(
                    genericErrorMessage,
                    ex,
                    true,
                    $"{ex.Message} with refId: {reference_id} and orderUUID {orderUUId}");
            }

            // This also checks the result of the final fetch, which the loop itself did not
            // inspect. The attempt value in the log shows how many retries were used.
            if (sezzleOrder == null || sezzleOrder.Authorization == null)
            {
                return await HandleErrorAsync(
                    genericErrorMessage,
                    null,
                    true,
                    $"Sezzle order or authorization not found for refId: {reference_id} and orderUUID {orderUUId} tried: {attempt}");
            }

            // Reference verification
            if (!string.IsNullOrWhiteSpace(sezzleOrder.ReferenceId) &&
                !string.Equals(sezzleOrder.ReferenceId, reference_id, StringComparison.OrdinalIgnoreCase))
            {
                // A Sezzle order whose reference differs from the callback's reference id,
                // compared without regard to case, is rejected. An empty reference on the Sezzle
                // side is accepted and only noted below.
                return await HandleErrorAsync(
                    genericErrorMessage,
                    null,
                    true,
                    $"Order mismatch refId: {reference_id} sezzle referenceId: {sezzleOrder.ReferenceId} and orderUUID {orderUUId}");
            }

            // An empty Sezzle reference does not stop the flow. It is only recorded when debug
            // output is on.
            if (string.IsNullOrWhiteSpace(sezzleOrder.ReferenceId) && _showDebugInfo)
            {
                await LogDebugInfoAsync(
                    $"Sezzle Hosted Checkout - reference id in sezzle order was empty. orderUUID {orderUUId} Sezzle to check!");
            }

            // Order expiration validation
            string stringSezzleOrderExpirationDate = sezzleOrder.Authorization?.Expiration;

            // MinValue is kept when the expiration is empty. ValidateOrderAuthorization then
            // rejects that case as a missing authorization.
            DateTime expirationDate = DateTime.MinValue;

            // The expiry is parsed with the invariant culture and normalised to UTC. A value
            // without an offset is treated as UTC, and one ending in +02:00 is moved back two
            // hours, so the later comparison with DateTime.UtcNow is like for like. Only a
            // non-empty string that fails to parse takes this branch.
            if (!string.IsNullOrEmpty(stringSezzleOrderExpirationDate) &&
                !DateTime.TryParse(
                    stringSezzleOrderExpirationDate,
                    CultureInfo.InvariantCulture,
                    DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal,
                    out expirationDate))
            {
                var messageExpiration = $"Sezzle Order provided wrong expiration date! " +
                                        $"expirationDate: {stringSezzleOrderExpirationDate} " +
                                        $"refId: {reference_id} " +
                                        $"and orderUUID {orderUUId}";

                return await HandleErrorAsync(
                    genericErrorMessage,
                    null,
                    true,
                    messageExpiration);
            }

            var (isValid, validationErrorMessage) = ValidateOrderAuthorization(sezzleOrder, expirationDate);

            // ValidateOrderAuthorization always supplies a message when it returns false, so this
            // branch runs for every invalid result.
            if (!isValid && !string.IsNullOrEmpty(validationErrorMessage))
            {
                return await HandleErrorAsync(
                    validationErrorMessage,
                    null,
                    true,
                    $"{validationErrorMessage} with refId: {reference_id} and orderUUID {orderUUId}");
            }

            // Handle rejected transaction
            if (!sezzleOrder.Authorization.Approved)
            {
                // A declined authorization shows the decline text to the shopper and logs it
                // together with the Sezzle UUID.
                var declineMessage = $"{PluginLog.PluginName} transaction for order #{reference_id} was declined.";

                return await HandleErrorAsync(
                    declineMessage,
                    null,
                    true,
                    $"{declineMessage} OrderUUID#{orderUUId}");
            }

            // Validate authorization amount
            if (sezzleOrder.Authorization.AuthorizationAmount == null)
            {
                return await HandleErrorAsync(
                    genericErrorMessage,
                    null,
                    true,
                    $"{PluginLog.PluginName} Authorization amount is null! orderId: {reference_id} and orderUUID {orderUUId}");
            }

            // The cast to decimal makes the division exact, so 2599 cents becomes 25.99 for
            // display. The comparisons that follow use the cent values, not this decimal.
            var orderAmountInCents = sezzleOrder.Authorization.AuthorizationAmount.AmountInCents;
            var orderAmount = (decimal)orderAmountInCents / 100;

            // Existing Nop order handling
            if (order != null)
            {
                // The nopCommerce total is converted to cents and compared with Sezzle's cents, so
                // both sides are whole numbers. For example, a total of 25.99 must match an
                // authorization of 2599.
                var nopTotalInCents = order.OrderTotal.ConvertToCents();

                // Timing mismatch
                if (nopTotalInCents != orderAmountInCents)
                {
                    // The formatted message shows both amounts, the order total and then the
                    // Sezzle amount.
                    var messageInvalidAmountFormat = await _localizationService.GetResourceAsync(PluginLocalizeResource.SezzleErrorMessage_InvalidAmountFormat);

                    var messageInvalidAmount = string.Format(
                        messageInvalidAmountFormat, order.OrderTotal, orderAmount);


                    return await HandleErrorAsync(
                        messageInvalidAmount,
                        null,
                        true,
                        $"{messageInvalidAmount} for refId: {reference_id} and orderUUID {orderUUId}");
                }
                // Exists and matches
                await AddOrderNoteAsync(order, sezzleOrder);
                // The order is marked paid only after the note is written. The stored UUID is
                // cleared last, so if an earlier step throws, a retried callback can still find
                // the UUID.
                await MarkOrderAsPaidAsync(order, sezzleOrder);
                await ClearSezzleSessionSelectionAsync();

                return RedirectToRoute(PluginRoutes.CheckoutComplete, new { orderId = order.Id });
            }

            // Create Order
            if (_sezzleHostedCheckoutSettings.CreateOrderMode == CreateOrderMode.BeforePayment)
            {
                // In BeforePayment mode the order should exist before the shopper reaches Sezzle,
                // so a missing order is reported as not found instead of being created here.
                var messageOrderNotFoundFormat = await _localizationService.GetResourceAsync(PluginLocalizeResource.SezzleErrorMessage_OrderNotFound);
                var messageOrderNotFound = string.Format(messageOrderNotFoundFormat, reference_id);

                return await HandleErrorAsync(
                    messageOrderNotFound,
                    null,
                    true,
                    $"{messageOrderNotFound} OrderUUID#{orderUUId}");
            }

            // In every mode except BeforePayment, the order is built now from the customer's
            // current cart in this store.
            var cart = await _shoppingCartService.GetShoppingCartAsync(customer, ShoppingCartType.ShoppingCart, store.Id);

            // An empty cart cannot produce an order, so the shopper sees the generic error.
            if (!cart.Any())
            {
                var messageCartNull = await _localizationService.GetResourceAsync(PluginLocalizeResource.SezzleErrorMessage_GenericErrorFormat);

                return await HandleErrorAsync(
                    messageCartNull,
                    null,
                    true,
                    $"{messageCartNull} for refId: {reference_id} and orderUUID {orderUUId}");
            }

            // The cart total is recalculated, not taken from the Sezzle order. A null total means
            // nopCommerce could not compute one.
            var orderTotalResult = await _orderTotalCalculationService.GetShoppingCartTotalAsync(cart);

            if (orderTotalResult.shoppingCartTotal == null)
            {
                var messageTotalItems = await _localizationService.GetResourceAsync(PluginLocalizeResource.SezzleErrorMessage_ErrorInGetShoppingCartTotalFormat);

                return await HandleErrorAsync(
                    messageTotalItems,
                    null,
                    true,
                    $"{messageTotalItems} for refId: {reference_id} and orderUUID {orderUUId}");
            }

            // A cart changed after the Sezzle checkout began gives a different total in cents and
            // is rejected before any order is placed.
            if (orderTotalResult.shoppingCartTotal.Value.ConvertToCents() != orderAmountInCents)
            {
                var messageInvalidAmountFormat = await _localizationService.GetResourceAsync(PluginLocalizeResource.SezzleErrorMessage_InvalidAmountFormat);

                var messageInvalidAmount = string.Format(
                    messageInvalidAmountFormat,
                    orderTotalResult.shoppingCartTotal.Value, orderAmount);

                return await HandleErrorAsync(
                    messageInvalidAmount,
                    null,
                    true,
                    $"{messageInvalidAmount} for refId: {reference_id} and orderUUID {orderUUId}");
            }

            if (_showDebugInfo)
            {
                await LogDebugInfoAsync(
                    "Placing order now"
                );
            }

            // Collects warnings only when order placement reports errors. A successful placement
            // returns before this model is used.
            var resultModel = new ErrorMessageModel();

            try
            {

                // All good — store payment method selected in session for step 4
                await _genericAttributeService.SaveAttributeAsync(
                    customer,
                    NopCustomerDefaults.SelectedPaymentMethodAttribute,
                    PluginLog.SystemName,
                    store.Id);


                // The new order gets the callback's GUID as its OrderGuid. A later callback with
                // the same reference id then finds it through GetOrderByGuidAsync and, once the
                // order is no longer Pending, goes straight to the completion page.
                var processPaymentRequest = new ProcessPaymentRequest
                {
                    StoreId = store.Id,
                    CustomerId = customer.Id,
                    PaymentMethodSystemName = PluginLog.SystemName,
                    OrderGuid = orderNumberGuid
                };

                var placeOrderResult = await _orderProcessingService.PlaceOrderAsync(processPaymentRequest);

                if (placeOrderResult.Success)
                {
                    // Clear any payment method data ONLY on success
                    await _orderProcessingService.SetProcessPaymentRequestAsync(null);

                    if (_showDebugInfo)
                    {
                        await LogDebugInfoAsync(
                           $"Orders/ConfirmCallbackHandler () order with Id# {placeOrderResult.PlacedOrder.Id} placed. Total: {placeOrderResult.PlacedOrder.OrderTotal}"
                       );
                    }

                    // This follows the same sequence as the existing-order path: write the note,
                    // mark the order paid, then clear the stored UUID.
                    await AddOrderNoteAsync(placeOrderResult.PlacedOrder, sezzleOrder);
                    await MarkOrderAsPaidAsync(placeOrderResult.PlacedOrder, sezzleOrder);
                    await ClearSezzleSessionSelectionAsync();

                    return RedirectToRoute(PluginRoutes.CheckoutComplete, new { orderId = placeOrderResult.PlacedOrder.Id });
                }

                // Handle placement errors
                var stringBuilder = new StringBuilder();

                // On failure the shopper sees the generic message followed by one formatted
                // warning for each placement error. The same errors are combined into a single log
                // entry.
                stringBuilder.AppendLine($"Sezzle Hosted Checkout caught errors during OrderPlacement process for refId: {reference_id} and orderUUID {orderUUId}");

                resultModel.Warnings.Add(await _localizationService.GetResourceAsync(PluginLocalizeResource.SezzleErrorMessage_GenericError));

                foreach (var error in placeOrderResult.Errors)
                {
                    resultModel.Warnings.Add(string.Format(await _localizationService.GetResourceAsync(PluginLocalizeResource.SezzleErrorMessage_OrderPlacementErrorFormat), error));

                    stringBuilder.AppendLine(string.Format("Error placing order: {0}", error));
                }
                if (_showDebugInfo)
                {
                    await LogDebugInfoAsync(stringBuilder.ToString());
                }

                // This entry has no exception object. The code then falls through to render the
                // error view with the collected warnings.
                await _logger.ErrorAsync(stringBuilder.ToString(), null);

            }
            catch (Exception ex)
            {
                // Unwrap and handle errors
                var exception = ex.InnerException ?? ex;

                // The inner exception is preferred when present, so the log shows the underlying
                // cause, not its wrapper.
                return await HandleErrorAsync(
                    genericErrorMessage,
                    exception,
                    true,
                    $"{exception.Message} with refId: {reference_id} and orderUUID {orderUUId}");
            }

            // This is reached only when PlaceOrderAsync returned without success and without
            // throwing.
            var viewPath = await ResolveViewPathHelper.GetViewPathAsync(PluginLayout.SezzleError_ViewPath);

            return View(viewPath, resultModel);
        }

        // Customer canceled the order
        public async Task<IActionResult> CancelCallbackHandler(string reference_id)
        {
            // The shopper reaches this handler by cancelling at Sezzle.
            if (_showDebugInfo)
            {
                await LogDebugInfoAsync($"Orders/CancelCallbackHandler () have been invoked. reference_id: {reference_id}");
            }

            // In AfterPayment mode no order exists yet, so the shopper is simply sent back to
            // choose a payment method.
            if (_sezzleHostedCheckoutSettings.CreateOrderMode == CreateOrderMode.AfterPayment)
            {
                return RedirectToRoute(PluginRoutes.CheckoutPaymentMethod);
            }

            // A reference that is not a GUID cannot identify an order, so the shopper is
            // redirected without any change.
            if (!Guid.TryParse(reference_id, out var guid))
            {
                return RedirectToAction("Details", "Order", new { area = string.Empty });
            }

            var current = await _orderService.GetOrderByGuidAsync(guid);
            var customer = await _workContext.GetCurrentCustomerAsync();

            // The order is cancelled only if it exists, belongs to the current customer, is still
            // Pending, uses this payment method, and nopCommerce allows its cancellation. Any
            // failed check redirects without touching the order.
            if (current == null ||
                    current.CustomerId != customer.Id ||
                    current.PaymentStatus != PaymentStatus.Pending ||
                    !string.Equals(current.PaymentMethodSystemName, PluginLog.SystemName, StringComparison.OrdinalIgnoreCase) || 
                    !_orderProcessingService.CanCancelOrder(current))
            {
                return RedirectToAction("Details", "Order", new { area = string.Empty });
            }

            // The stored Sezzle UUID is cleared first, so the abandoned Sezzle order cannot be
            // confirmed against this customer later.
            await ClearSezzleSessionSelectionAsync();
            await _orderProcessingService.CancelOrderAsync(current, true);

            return RedirectToRoute(PluginRoutes.OrderDetails, new { orderId = current.Id });
        }

        #region Private helpers

        /// <summary>
        /// Removes the UUID from the session, then deletes the customer attribute with the same key
        /// for the current store, matching the key without regard to case. The loop stops at the
        /// first match, and attributes held for other stores are left in place.
        /// </summary>
        private async Task ClearSezzleSessionSelectionAsync()
        {
            var store = await _storeContext.GetCurrentStoreAsync();
            var customer = await _workContext.GetCurrentCustomerAsync();
            HttpContext.Session.Remove(SezzleHostedCheckoutDefaults.OrderUUId);

            var attributes = await _genericAttributeService.GetAttributesForEntityAsync(
                customer.Id,
                nameof(Customer));

            foreach (var attr in attributes)
            {
                if (attr.StoreId == store.Id && attr.Key.Equals(SezzleHostedCheckoutDefaults.OrderUUId, StringComparison.InvariantCultureIgnoreCase))
                {
                    await _genericAttributeService.DeleteAttributeAsync(attr);
                    break;
                }
            }

        }

        #endregion
    }
}
