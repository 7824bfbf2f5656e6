// Example host: the public store pages each job starts from (catalog, product, cart, checkout steps, order details).
using Microsoft.AspNetCore.Mvc;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Services.Common;
using Nop.Services.Payments;
using Nop.Web.Models.Catalog;

namespace ExampleHost.Controllers;

public class HostController(DataStore data, OrderServices orders, IGenericAttributeService attributes) : Controller
{
    private int StoreId => data.Stores[0].Id;
    private Customer Customer => data.Customers[0];
    private Task<IList<ShoppingCartItem>> CartAsync() => orders.GetShoppingCartAsync(Customer, ShoppingCartType.ShoppingCart, StoreId);
    private Task<string> SelectedMethodAsync() => attributes.GetAttributeAsync<string>(Customer, NopCustomerDefaults.SelectedPaymentMethodAttribute, StoreId);

    private static ProductPriceModel Price(Product p) => new() { PriceValue = p.Price };

    [HttpGet("/")]
    public IActionResult Catalog() =>
        View(data.Products.Where(p => p.ParentGroupedProductId == 0)
            .Select(p => (p, new ProductOverviewModel { Id = p.Id, ProductType = p.ProductType, ProductPrice = Price(p) })).ToList());

    [HttpGet("product/{id:int}")]
    public IActionResult Product(int id)
    {
        var product = data.Products.FirstOrDefault(p => p.Id == id);
        if (product == null)
            return NotFound();
        ViewBag.Product = product;
        return View(new ProductDetailsModel
        {
            Id = id, ProductType = product.ProductType, ProductPrice = Price(product),
            AssociatedProducts = data.Products.Where(p => p.ParentGroupedProductId == id)
                .Select(p => new ProductDetailsModel { Id = p.Id, ProductType = p.ProductType, ProductPrice = Price(p) }).ToList()
        });
    }

    [HttpPost("cart/add/{id:int}")]
    public IActionResult AddToCart(int id)
    {
        data.Add(data.Cart, new ShoppingCartItem { CustomerId = Customer.Id, StoreId = StoreId, ProductId = id, Quantity = 1 });
        return Redirect("/cart");
    }

    [HttpGet("cart")]
    public async Task<IActionResult> Cart()
    {
        var cart = await CartAsync();
        ViewBag.Totals = cart.Any() ? await orders.ComputeAsync(cart, await SelectedMethodAsync()) : null;
        return View(cart);
    }

    [HttpGet("checkout/paymentmethod", Name = "CheckoutPaymentMethod")]
    public async Task<IActionResult> PaymentMethod()
    {
        var cart = await CartAsync();
        // Only the first installed plugin is offered. nopCommerce lists every active payment
        // method of the store that does not hide itself.
        var method = await orders.LoadPluginBySystemNameAsync(data.InstalledPlugins.FirstOrDefault());
        var offered = cart.Any() && method != null && orders.IsPluginActive(method) && !await method.HidePaymentMethodAsync(cart);
        ViewBag.Description = offered ? await method.GetPaymentMethodDescriptionAsync() : null;
        ViewBag.Fee = offered ? await method.GetAdditionalHandlingFeeAsync(cart) : 0m;
        return View(offered ? method : null);
    }

    [HttpPost("checkout/paymentmethod")]
    public async Task<IActionResult> SelectPaymentMethod(string systemName)
    {
        await attributes.SaveAttributeAsync(Customer, NopCustomerDefaults.SelectedPaymentMethodAttribute, systemName, StoreId);
        var method = await orders.LoadPluginBySystemNameAsync(systemName);
        // Only SkipPaymentInfo decides here. nopCommerce can also skip the step for redirection
        // methods when its payment settings ask for it.
        return Redirect(method?.SkipPaymentInfo == true ? "/checkout/confirm" : "/checkout/paymentinfo");
    }

    [HttpGet("checkout/paymentinfo")]
    public async Task<IActionResult> PaymentInfo() => View(await orders.LoadPluginBySystemNameAsync(await SelectedMethodAsync()));

    [HttpGet("checkout/confirm")]
    public async Task<IActionResult> Confirm()
    {
        var cart = await CartAsync();
        return View(cart.Any() ? await orders.ComputeAsync(cart, await SelectedMethodAsync()) : null);
    }

    [HttpPost("checkout/confirm")]
    public async Task<IActionResult> PlaceOrder()
    {
        var result = await orders.PlaceOrderAsync(new ProcessPaymentRequest
        {
            StoreId = StoreId, CustomerId = Customer.Id, PaymentMethodSystemName = await SelectedMethodAsync()
        });
        if (!result.Success)
        {
            ViewBag.Errors = string.Join(" ", result.Errors);
            return View("Confirm", null);
        }
        return await PostProcessAsync(result.PlacedOrder, Url.RouteUrl("CheckoutCompleted", new { orderId = result.PlacedOrder.Id }));
    }

    /// <summary>As nopCommerce: the payment method may redirect the browser (to its checkout page).</summary>
    private async Task<IActionResult> PostProcessAsync(Order order, string next)
    {
        var method = await orders.LoadPluginBySystemNameAsync(order.PaymentMethodSystemName);
        try
        {
            await method.PostProcessPaymentAsync(new PostProcessPaymentRequest { Order = order });
        }
        catch (Exception ex)
        {
            return Content($"Payment error: {ex.Message}");
        }
        // Only a 302 counts as the method having redirected. nopCommerce's
        // IsRequestBeingRedirected also accepts a 301.
        return Response.StatusCode == 302 ? new EmptyResult() : Redirect(next);
    }

    [HttpGet("checkout/completed/{orderId:int}", Name = "CheckoutCompleted")]
    public IActionResult Completed(int orderId) =>
        Content($"<html><body><h1>Thank you</h1><p id=\"completed\">Order #{orderId} is placed.</p><a href=\"/orderdetails/{orderId}\">Order details</a></body></html>", "text/html");

    [HttpGet("orderdetails/{orderId:int}", Name = "OrderDetails")]
    [HttpGet("Order/Details")]
    public async Task<IActionResult> OrderDetails(int orderId)
    {
        var order = await orders.GetOrderByIdAsync(orderId);
        var method = order == null ? null : await orders.LoadPluginBySystemNameAsync(order.PaymentMethodSystemName);
        ViewBag.CanRetry = method != null && order.PaymentStatus == PaymentStatus.Pending && order.OrderStatus != OrderStatus.Cancelled &&
                           await method.CanRePostProcessPaymentAsync(order);
        return View(order);
    }

    [HttpPost("orderdetails/{orderId:int}/repost")]
    public async Task<IActionResult> RetryPayment(int orderId)
    {
        var order = await orders.GetOrderByIdAsync(orderId);
        var method = await orders.LoadPluginBySystemNameAsync(order.PaymentMethodSystemName);
        // Only the method is asked here. nopCommerce's payment service first also requires a
        // pending, non-cancelled, non-deleted order and the store's re-posting setting.
        if (!await method.CanRePostProcessPaymentAsync(order))
            return Redirect($"/orderdetails/{orderId}");
        return await PostProcessAsync(order, $"/orderdetails/{orderId}");
    }
}
