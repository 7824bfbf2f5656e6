/*
 * Walks the storefront checkout with the plugin as the payment method, in both order modes.
 * CreateOrderModeId 2, the default of InstallAndConfigureAsync, creates the order only when the
 * shopper comes back approved from the Sezzle checkout page. CreateOrderModeId 0 places the order
 * first and then sends the browser to Sezzle. TransactModeId sets whether an approved order ends
 * Authorized (0) or Paid (2). The host's cart totals 105.84, and the checks cover the fee, the
 * minimum subtotal, the session amount, the outcomes of the return handler, cancelling and
 * retrying payment.
 */
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Xunit;

namespace SezzleHostedCheckout.Tests;

public class CheckoutTests : HostTest
{
    [Fact]
    public async Task Payment_method_is_offered_with_description_and_fee_and_hidden_under_the_minimum()
    {
        // A fixed fee is shown as given.
        await InstallAndConfigureAsync(("AdditionalFee", "2.50"));
        var page = await GetAsync("/checkout/paymentmethod");
        Assert.Contains("Pay later in interest-free instalments with Sezzle.", page);
        Assert.Contains("id=\"fee\">2.50<", page);

        // As a percentage, 10 means 10% of the 105.84 cart: 10.584, shown as 10.58.
        await InstallAndConfigureAsync(("AdditionalFee", "10"), ("AdditionalFeePercentage", "true"));
        Assert.Contains("id=\"fee\">10.58<", await GetAsync("/checkout/paymentmethod"));

        // The minimum is inclusive. At 105.85 the 105.84 subtotal falls short and no method is
        // left to choose; at 105.84 they are equal and the method stays offered.
        await InstallAndConfigureAsync(("MinimumSubTotalAmount", "105.85"));
        Assert.Contains("id=\"no-methods\"", await GetAsync("/checkout/paymentmethod"));
        await InstallAndConfigureAsync(("MinimumSubTotalAmount", "105.84"));
        Assert.DoesNotContain("id=\"no-methods\"", await GetAsync("/checkout/paymentmethod"));
    }

    [Fact]
    public async Task Payment_info_makes_a_session_for_the_cart_total_with_fee()
    {
        await InstallAndConfigureAsync(("AdditionalFee", "1.50"));
        // The session amount is the cart total plus the fee: 105.84 + 1.50 = 107.34. The checkout
        // link points at the Sezzle address rewritten onto the host's /sezzle path.
        var checkoutUrl = await CheckoutUrlAsync();
        Assert.StartsWith("http://localhost/sezzle/checkout/", checkoutUrl);
        Assert.Contains("id=\"amount\">107.34 USD<", await GetAsync(checkoutUrl));
    }

    [Fact]
    public async Task Payment_info_shows_the_licence_view_when_expired_a_warning_on_an_empty_cart_and_the_info_view_before_payment()
    {
        // In order-before-payment mode the payment info step shows an info view instead of a
        // checkout link, because the browser reaches Sezzle only after confirm.
        await InstallAndConfigureAsync(("CreateOrderModeId", "0"));
        await SelectSezzleAsync();
        Assert.Contains("class=\"sezzle-info\"", await GetAsync("/checkout/paymentinfo"));

        await InstallAndConfigureAsync();
        // With the cart emptied no session can be made, so the step shows a warning.
        Data.Cart.Clear();
        Assert.Contains("The Sezzle checkout could not be prepared for your shopping cart.", await GetAsync("/checkout/paymentinfo"));

        // A trial start 31 days back ends the 30-day trial. The step then shows the licence
        // message and no checkout link.
        DateTrialBack(31);
        var page = await GetAsync("/checkout/paymentinfo");
        Assert.Contains("the trial period ended on", page);
        Assert.DoesNotContain("sezzle-checkout", page);
    }

    [Fact]
    public async Task Placing_an_order_before_payment_redirects_to_the_session_of_the_placed_order()
    {
        // TransactModeId 2 captures on approval, so the placed order goes from Pending to Paid.
        await InstallAndConfigureAsync(("CreateOrderModeId", "0"), ("TransactModeId", "2"));
        var checkoutUrl = await PlaceOrderAsync();
        Assert.StartsWith("http://localhost/sezzle/checkout/", checkoutUrl);
        Assert.Equal(PaymentStatus.Pending, LastOrder.PaymentStatus);
        // Placing the order empties the cart before the shopper has paid.
        Assert.Empty(Data.Cart);
        Assert.Contains("id=\"amount\">105.84 USD<", await GetAsync(checkoutUrl));

        var (url, _) = await ChooseAsync(checkoutUrl, "approve");
        Assert.Equal($"http://localhost/checkout/completed/{LastOrder.Id}", url);
        Assert.Equal(PaymentStatus.Paid, LastOrder.PaymentStatus);
        // The last segment of the checkout URL is the session id, stored as the capture
        // transaction id.
        Assert.Equal(LastOrder.CaptureTransactionId, new Uri(checkoutUrl).Segments.Last());
    }

    [Fact]
    public async Task Approval_after_payment_places_the_order_authorized_with_a_note()
    {
        await InstallAndConfigureAsync();
        var checkoutUrl = await CheckoutUrlAsync();
        var (url, _) = await ChooseAsync(checkoutUrl, "approve");
        var order = LastOrder;
        Assert.Equal($"http://localhost/checkout/completed/{order.Id}", url);
        // With the default TransactModeId 0 the approval only authorizes, and the session id
        // becomes the authorization transaction id.
        Assert.Equal(PaymentStatus.Authorized, order.PaymentStatus);
        Assert.Equal(105.84m, order.OrderTotal);
        Assert.Equal(new Uri(checkoutUrl).Segments.Last(), order.AuthorizationTransactionId);
        Assert.Contains("Sezzle Hosted Checkout Amount: 105.84", Data.OrderNotes.Single(n => n.OrderId == order.Id).Note);
        Assert.Empty(Data.Cart);

        // the same return again finds the order already paid
        var again = await FollowAsync(await Client.GetAsync($"/plugins/sezzlehostedcheckoutpayment/confirmcallbackhandler?reference_id={order.OrderGuid}"));
        Assert.Equal(url, again.Url);
        Assert.Single(Data.Orders);
    }

    [Fact]
    public async Task Return_errors_show_the_error_view()
    {
        await InstallAndConfigureAsync();
        const string handler = "/plugins/sezzlehostedcheckoutpayment/confirmcallbackhandler";
        // Three lookup failures: no reference_id, a reference that is not a GUID, and a GUID
        // matching nothing.
        Assert.Contains("The order reference is missing.", await GetAsync(handler));
        Assert.Contains("The order reference abc is not valid.", await GetAsync($"{handler}?reference_id=abc"));

        // no order and no Sezzle order UUID stored for the customer
        var unknown = Guid.NewGuid();
        Assert.Contains($"Order {unknown} was not found.", await GetAsync($"{handler}?reference_id={unknown}"));

        var declined = await ChooseAsync(await CheckoutUrlAsync(), "decline");
        Assert.Matches("class=\"sezzle-errors\">\\s*<li>Sezzle Hosted Checkout transaction for order #[0-9a-f-]+ was declined.", declined.Body);

        var checkoutUrl = await CheckoutUrlAsync();
        // Eight days back, the approval this session grants has already run out. The shift is
        // reset so later sessions are current.
        Clock.Shift = TimeSpan.FromDays(-8);
        Assert.Contains("Sezzle Hosted Checkout : Order expired!", (await ChooseAsync(checkoutUrl, "approve")).Body);
        Clock.Shift = TimeSpan.Zero;

        checkoutUrl = await CheckoutUrlAsync();
        // Raising the first cart line to 3 after the session was made changes the cart total to
        // 149.04. That no longer matches the 105.84 Sezzle approved, so no order is created.
        Data.Cart[0].Quantity = 3;
        var mismatch = await ChooseAsync(checkoutUrl, "approve");
        Assert.Contains("The order total 149.04 does not match the amount 105.84 approved by Sezzle.", mismatch.Body);
        Assert.Empty(Data.Orders);
    }

    [Fact]
    public async Task Return_before_payment_is_refused_for_an_order_not_placed_or_of_another_customer()
    {
        await InstallAndConfigureAsync();
        var checkoutUrl = await CheckoutUrlAsync();
        // The session was made in after-payment mode. After switching to before-payment mode, its
        // return looks for a placed order, and none exists.
        await InstallAndConfigureAsync(("CreateOrderModeId", "0"));
        var (_, body) = await ChooseAsync(checkoutUrl, "approve");
        Assert.Matches("<li>Order [0-9a-f-]+ was not found.</li>", body);
        Assert.Empty(Data.Orders);

        checkoutUrl = await PlaceOrderAsync();
        // An order of another customer is treated as not found, and its payment status stays
        // Pending.
        LastOrder.CustomerId = 2;
        (_, body) = await ChooseAsync(checkoutUrl, "approve");
        Assert.Contains($"<li>Order {LastOrder.OrderGuid} was not found.</li>", body);
        Assert.Equal(PaymentStatus.Pending, LastOrder.PaymentStatus);
    }

    [Fact]
    public async Task Cancel_returns_to_the_payment_method_step_after_payment_and_cancels_the_order_before_payment()
    {
        await InstallAndConfigureAsync();
        // In after-payment mode, cancel sends the shopper back to choose a payment method, and no
        // order exists.
        var (url, _) = await ChooseAsync(await CheckoutUrlAsync(), "cancel");
        Assert.Equal("http://localhost/checkout/paymentmethod", url);
        Assert.Empty(Data.Orders);

        // In before-payment mode, cancel cancels the placed order and lands on its details page.
        await InstallAndConfigureAsync(("CreateOrderModeId", "0"));
        (url, var body) = await ChooseAsync(await PlaceOrderAsync(), "cancel");
        Assert.Equal($"http://localhost/orderdetails/{LastOrder.Id}", url);
        Assert.Equal(OrderStatus.Cancelled, LastOrder.OrderStatus);
        Assert.Contains("id=\"order-status\">Cancelled<", body);
    }

    [Fact]
    public async Task Recurring_payments_are_not_supported_and_repost_is_allowed_before_payment_only()
    {
        await InstallAndConfigureAsync();
        // Product 5 in the cart makes placing the order fail with the recurring error, and no
        // order remains.
        await PostAsync("/cart/add/5");
        var (_, body) = await ChooseAsync(await CheckoutUrlAsync(), "approve");
        Assert.Contains("<li>Error placing the order: Recurring payment not supported</li>", body);
        Assert.Empty(Data.Orders);

        // Product 5 is taken out so an order can be placed. A declined before-payment order offers
        // Retry payment, admin cancelrecurring is refused, and in mode 2 the retry link is gone.
        Data.Cart.RemoveAll(i => i.ProductId == 5);
        await InstallAndConfigureAsync(("CreateOrderModeId", "0"));
        await ChooseAsync(await PlaceOrderAsync(), "decline");
        Assert.Contains("Retry payment", await GetAsync($"/orderdetails/{LastOrder.Id}"));
        Assert.Contains("Recurring payment not supported", await AdminOrderAsync("cancelrecurring"));
        await InstallAndConfigureAsync(("CreateOrderModeId", "2"));
        Assert.DoesNotContain("Retry payment", await GetAsync($"/orderdetails/{LastOrder.Id}"));

        // the retry in order-before-payment mode sends the browser to a new Sezzle session for the order
        await InstallAndConfigureAsync(("CreateOrderModeId", "0"));
        // repost answers with a redirect whose Location is a new checkout URL. Approving there
        // authorizes the existing order without creating another.
        var checkoutUrl = (await PostAsync($"/orderdetails/{LastOrder.Id}/repost")).Headers.Location?.ToString();
        Assert.Equal($"http://localhost/checkout/completed/{LastOrder.Id}", (await ChooseAsync(checkoutUrl, "approve")).Url);
        Assert.Equal(PaymentStatus.Authorized, LastOrder.PaymentStatus);
    }
}
