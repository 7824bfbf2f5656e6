// Example host (stand-in for nopCommerce's order, cart, totals and payment plugin services): in memory, totals
// computed the same way for a cart and the order placed from it.
using System.Reflection;
using System.Text.Json;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Discounts;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Core.Domain.Shipping;
using Nop.Services.Attributes;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Orders;
using Nop.Services.Payments;
using Nop.Services.Plugins;

namespace ExampleHost;

/// <summary>The plugin as the host found it in Plugins/: plugin.json, its assembly and its payment method type.</summary>
public class PluginHost
{
    public PluginDescriptor Descriptor { get; private init; }
    public Assembly Assembly { get; private init; }
    public Type PaymentMethodType { get; private init; }

    public static PluginHost Load(string pluginFolder)
    {
        var descriptor = JsonSerializer.Deserialize<PluginDescriptor>(File.ReadAllText(Path.Combine(pluginFolder, "plugin.json")));
        var assembly = Assembly.LoadFrom(Path.Combine(pluginFolder, descriptor.FileName));
        return new PluginHost
        {
            Descriptor = descriptor,
            Assembly = assembly,
            PaymentMethodType = assembly.GetTypes().Single(t => typeof(IPaymentMethod).IsAssignableFrom(t) && !t.IsAbstract)
        };
    }

    /// <summary>A new instance of the payment method (and widget), with its descriptor, from the given services.</summary>
    public IPaymentMethod Create(IServiceProvider services)
    {
        var method = (IPaymentMethod)ActivatorUtilities.CreateInstance(services, PaymentMethodType);
        method.PluginDescriptor = Descriptor;
        return method;
    }

    public IEnumerable<Type> TypesOf<T>() => Assembly.GetTypes().Where(t => typeof(T).IsAssignableFrom(t) && t.IsClass && !t.IsAbstract);
}

public record Totals(decimal Items, decimal Attributes, decimal Shipping, decimal Discount, Discount AppliedDiscount, decimal Tax, decimal Fee, decimal Total);

public class OrderServices(DataStore data, PluginHost plugin, IServiceProvider services, ISettingService settingService,
    IGenericAttributeService attributeService, IAttributeParser<CheckoutAttribute, CheckoutAttributeValue> attributeParser) : IOrderService, IOrderProcessingService, IOrderTotalCalculationService,
    IShoppingCartService, IPaymentPluginManager, IPaymentService
{
    #region Totals

    private Product ProductOf(ShoppingCartItem item) => data.Products.First(p => p.Id == item.ProductId);

    public async Task<Totals> ComputeAsync(IList<ShoppingCartItem> cart, string paymentMethodSystemName)
    {
        var customer = data.Customers.First(c => c.Id == cart.FirstOrDefault()?.CustomerId);
        var items = cart.Sum(i => ProductOf(i).Price * i.Quantity);
        var attributes = 0m;
        var xml = await attributeService.GetAttributeAsync<string>(customer, NopCustomerDefaults.CheckoutAttributes, data.Stores[0].Id);
        await foreach (var (_, values) in attributeParser.ParseAttributeValues(xml))
            await foreach (var value in values)
                attributes += value.PriceAdjustment;
        // Shipping is one flat rate from the data whenever any product in the cart ships, with no
        // shipping method or rate computation as in nopCommerce.
        var shipping = cart.Any(i => ProductOf(i).IsShipEnabled) ? data.FlatShipping : 0;
        // The first discount in the data applies to every cart as a fixed amount, capped at items
        // plus attributes, with no requirements checked; nopCommerce validates each discount and
        // its requirements.
        var discount = data.Discounts.FirstOrDefault();
        var discountAmount = Math.Min(discount?.DiscountAmount ?? 0, items + attributes);
        var tax = Math.Round((items + attributes + shipping - discountAmount) * data.TaxRate / 100, 2);
        var fee = paymentMethodSystemName == null ? 0 : await GetAdditionalHandlingFeeAsync(cart, paymentMethodSystemName);
        return new Totals(items, attributes, shipping, discountAmount, discountAmount > 0 ? discount : null, tax, fee,
            items + attributes + shipping - discountAmount + tax + fee);
    }

    private async Task<string> SelectedMethodAsync(IList<ShoppingCartItem> cart) =>
        await attributeService.GetAttributeAsync<string>(data.Customers.First(c => c.Id == cart[0].CustomerId),
            NopCustomerDefaults.SelectedPaymentMethodAttribute, data.Stores[0].Id);

    public async Task<(decimal? shoppingCartTotal, decimal discountAmount, List<Discount> appliedDiscounts, decimal appliedGiftCardsAmount, int redeemedRewardPoints, decimal redeemedRewardPointsAmount)>
        GetShoppingCartTotalAsync(IList<ShoppingCartItem> cart, bool? useRewardPoints = null, bool usePaymentMethodAdditionalFee = true)
    {
        if (!cart.Any())
            return (0, 0, new(), 0, 0, 0);
        var totals = await ComputeAsync(cart, usePaymentMethodAdditionalFee ? await SelectedMethodAsync(cart) : null);
        return (totals.Total, totals.Discount, totals.AppliedDiscount == null ? new() : new() { totals.AppliedDiscount }, 0, 0, 0);
    }

    public async Task<(decimal discountAmount, List<Discount> appliedDiscounts, decimal subTotalWithoutDiscount, decimal subTotalWithDiscount, SortedDictionary<decimal, decimal> taxRates)>
        GetShoppingCartSubTotalAsync(IList<ShoppingCartItem> cart, bool includingTax)
    {
        var totals = await ComputeAsync(cart, null);
        var subTotal = totals.Items + totals.Attributes;
        // No discount is reported and includingTax is ignored, so both subtotals equal items plus
        // attributes, unlike nopCommerce's subtotal calculation.
        return (0, new(), subTotal, subTotal, new());
    }

    public async Task<(decimal taxTotal, SortedDictionary<decimal, decimal> taxRates, decimal paymentMethodAdditionalFeeTax)> GetTaxTotalAsync(IList<ShoppingCartItem> cart, bool usePaymentMethodAdditionalFee = true) =>
        ((await ComputeAsync(cart, null)).Tax, new(), 0);

    public async Task<(decimal? shippingTotal, decimal taxRate, List<Discount> appliedDiscounts, decimal discountAmount)> GetShoppingCartShippingTotalAsync(IList<ShoppingCartItem> cart, bool includingTax) =>
        ((await ComputeAsync(cart, null)).Shipping, 0, new(), 0);

    public async Task<decimal> CalculatePaymentAdditionalFeeAsync(IList<ShoppingCartItem> cart, decimal fee, bool usePercentage) =>
        usePercentage && cart.Any() ? Math.Round((await ComputeAsync(cart, null)).Total * fee / 100, 2) : fee;

    #endregion

    #region Cart

    public Task<IList<ShoppingCartItem>> GetShoppingCartAsync(Customer customer, ShoppingCartType? shoppingCartType = null, int storeId = 0) =>
        Task.FromResult<IList<ShoppingCartItem>>(data.Cart.Where(i => i.CustomerId == customer.Id &&
            (shoppingCartType == null || i.ShoppingCartType == shoppingCartType) && (storeId == 0 || i.StoreId == storeId)).ToList());

    public Task<bool> ShoppingCartRequiresShippingAsync(IList<ShoppingCartItem> shoppingCart) =>
        Task.FromResult(shoppingCart.Any(i => ProductOf(i).IsShipEnabled));

    public Task<(decimal unitPrice, decimal discountAmount, List<Discount> appliedDiscounts)> GetUnitPriceAsync(ShoppingCartItem shoppingCartItem, bool includeDiscounts) =>
        Task.FromResult((ProductOf(shoppingCartItem).Price, 0m, new List<Discount>()));

    #endregion

    #region Payment plugins

    public Task<IPaymentMethod> LoadPluginBySystemNameAsync(string systemName, Customer customer = null, int storeId = 0)
    {
        // Only the one loaded plugin can be found, and only while it is installed; the customer
        // and store restrictions that nopCommerce applies are ignored, and each call creates a new
        // instance.
        if (!string.Equals(systemName, plugin.Descriptor.SystemName, StringComparison.OrdinalIgnoreCase) || !data.InstalledPlugins.Contains(systemName))
            return Task.FromResult<IPaymentMethod>(null);
        return Task.FromResult(plugin.Create(services));
    }

    public bool IsPluginActive(IPaymentMethod paymentMethod) =>
        settingService.LoadSettingAsync<PaymentSettings>().Result.ActivePaymentMethodSystemNames.Contains(paymentMethod.PluginDescriptor.SystemName);

    public async Task<decimal> GetAdditionalHandlingFeeAsync(IList<ShoppingCartItem> cart, string paymentMethodSystemName)
    {
        var method = await LoadPluginBySystemNameAsync(paymentMethodSystemName);
        return method == null ? 0 : await method.GetAdditionalHandlingFeeAsync(cart);
    }

    #endregion

    #region Orders

    public Task<Order> GetOrderByIdAsync(int orderId) => Task.FromResult(data.Orders.FirstOrDefault(o => o.Id == orderId));
    public Task<Order> GetOrderByGuidAsync(Guid orderGuid) => Task.FromResult(data.Orders.FirstOrDefault(o => o.OrderGuid == orderGuid));
    public Task<IList<OrderItem>> GetOrderItemsAsync(int orderId) => Task.FromResult<IList<OrderItem>>(data.OrderItems.Where(i => i.OrderId == orderId).ToList());
    /// <summary>
    /// Nothing is written here, because orders are the objects held in the in-memory list, so
    /// changes made to them already stay.
    /// </summary>
    public Task UpdateOrderAsync(Order order) => Task.CompletedTask;

    public Task InsertOrderNoteAsync(OrderNote orderNote)
    {
        data.Add(data.OrderNotes, orderNote);
        return Task.CompletedTask;
    }

    /// <summary>Places the order from the customer's cart: the payment method processes it (recurring items through
    /// its recurring call), the given OrderGuid is kept and the cart is emptied.</summary>
    public async Task<PlaceOrderResult> PlaceOrderAsync(ProcessPaymentRequest processPaymentRequest)
    {
        // Unlike nopCommerce, no stock, gift cards, reward points, order notes or notification
        // messages are handled, and a failed payment returns before anything is stored, leaving
        // the cart as it was.
        var result = new PlaceOrderResult();
        var customer = data.Customers.First(c => c.Id == processPaymentRequest.CustomerId);
        var cart = await GetShoppingCartAsync(customer, ShoppingCartType.ShoppingCart, processPaymentRequest.StoreId);
        var method = await LoadPluginBySystemNameAsync(processPaymentRequest.PaymentMethodSystemName);
        if (!cart.Any() || method == null || !IsPluginActive(method))
        {
            result.Errors.Add(cart.Any() ? "Payment method is not available" : "Cart is empty");
            return result;
        }

        var totals = await ComputeAsync(cart, processPaymentRequest.PaymentMethodSystemName);
        processPaymentRequest.OrderTotal = totals.Total;
        if (processPaymentRequest.OrderGuid == Guid.Empty)
            processPaymentRequest.OrderGuid = Guid.NewGuid();
        var payment = cart.Any(i => ProductOf(i).IsRecurring)
            ? await method.ProcessRecurringPaymentAsync(processPaymentRequest)
            : await method.ProcessPaymentAsync(processPaymentRequest);
        if (!payment.Success)
        {
            result.Errors = payment.Errors.ToList();
            return result;
        }

        var order = data.Add(data.Orders, new Order
        {
            OrderGuid = processPaymentRequest.OrderGuid,
            StoreId = processPaymentRequest.StoreId,
            CustomerId = customer.Id,
            BillingAddressId = customer.BillingAddressId ?? 0,
            ShippingAddressId = customer.ShippingAddressId,
            PaymentMethodSystemName = processPaymentRequest.PaymentMethodSystemName,
            OrderStatus = OrderStatus.Pending,
            PaymentStatus = payment.NewPaymentStatus,
            ShippingStatus = totals.Shipping > 0 ? ShippingStatus.NotYetShipped : ShippingStatus.ShippingNotRequired,
            CheckoutAttributesXml = await attributeService.GetAttributeAsync<string>(customer, NopCustomerDefaults.CheckoutAttributes, processPaymentRequest.StoreId),
            OrderSubtotalExclTax = totals.Items + totals.Attributes,
            OrderShippingExclTax = totals.Shipping,
            PaymentMethodAdditionalFeeExclTax = totals.Fee,
            OrderTax = totals.Tax,
            OrderDiscount = totals.Discount,
            OrderTotal = totals.Total
        });
        foreach (var item in cart)
            data.Add(data.OrderItems, new OrderItem { OrderId = order.Id, ProductId = item.ProductId, Quantity = item.Quantity, UnitPriceExclTax = ProductOf(item).Price });
        if (totals.AppliedDiscount != null)
            data.Add(data.DiscountUsage, new DiscountUsageHistory { DiscountId = totals.AppliedDiscount.Id, OrderId = order.Id });
        lock (data.Cart)
            data.Cart.RemoveAll(cart.Contains);

        result.PlacedOrder = order;
        return result;
    }

    public Task SetProcessPaymentRequestAsync(ProcessPaymentRequest processPaymentRequest) => Task.CompletedTask;

    public bool CanMarkOrderAsPaid(Order order) =>
        order.OrderStatus != OrderStatus.Cancelled && order.PaymentStatus is not (PaymentStatus.Paid or PaymentStatus.Refunded or PaymentStatus.Voided);

    public Task MarkAsAuthorizedAsync(Order order)
    {
        order.PaymentStatus = PaymentStatus.Authorized;
        return Task.CompletedTask;
    }

    public Task MarkOrderAsPaidAsync(Order order)
    {
        // Only the two statuses change here, whereas nopCommerce also records the paid date, adds
        // an order note and publishes an event.
        order.PaymentStatus = PaymentStatus.Paid;
        order.OrderStatus = OrderStatus.Processing;
        return Task.CompletedTask;
    }

    public bool CanCancelOrder(Order order) => order.OrderStatus != OrderStatus.Cancelled;

    public Task CancelOrderAsync(Order order, bool notifyCustomer)
    {
        // notifyCustomer is ignored and nothing is reversed, unlike nopCommerce, which also
        // returns stock and can notify the customer.
        order.OrderStatus = OrderStatus.Cancelled;
        return Task.CompletedTask;
    }

    #endregion
}
