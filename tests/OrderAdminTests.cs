/*
 * Covers the admin order operations capture, refund and void on an order that the
 * default-configured checkout leaves Authorized. The checks look at the resulting payment status
 * and at the errors returned for operations that are refused.
 */
using Nop.Core.Domain.Payments;
using Xunit;

namespace SezzleHostedCheckout.Tests;

public class OrderAdminTests : HostTest
{
    /// <summary>
    /// The default mode creates the order on approval with an authorization only.
    /// </summary>
    private async Task AuthorizedOrderAsync()
    {
        await InstallAndConfigureAsync();
        await ChooseAsync(await CheckoutUrlAsync(), "approve");
        Assert.Equal(PaymentStatus.Authorized, LastOrder.PaymentStatus);
    }

    [Fact]
    public async Task Capture_is_refused_with_wrong_merchant_keys_marks_the_order_paid_and_a_second_capture_is_refused()
    {
        await AuthorizedOrderAsync();
        // A wrong public key makes capture fail and leaves the order Authorized. With the keys
        // restored, capture takes the full amount, and a second capture finds nothing left.
        await InstallAndConfigureAsync(("PublicKey", "sz_pub_wrong"));
        Assert.Contains("Invalid public or private key", await AdminOrderAsync("capture"));
        Assert.Equal(PaymentStatus.Authorized, LastOrder.PaymentStatus);

        await InstallAndConfigureAsync();
        Assert.Contains("id=\"payment-status\">Paid<", await AdminOrderAsync("capture"));
        Assert.Contains("The amount exceeds what is authorized and not yet captured", await AdminOrderAsync("capture"));
        Assert.Equal(PaymentStatus.Paid, LastOrder.PaymentStatus);
    }

    [Fact]
    public async Task Refund_partially_then_fully_and_over_refund_is_refused()
    {
        await AuthorizedOrderAsync();
        await AdminOrderAsync("capture");
        // Of the 105.84 captured, refunding 10.84 leaves 95.00. So 95.01 is refused, and 95.00
        // refunds the rest, making the refunded total 105.84.
        Assert.Contains("id=\"payment-status\">PartiallyRefunded<", await AdminOrderAsync("refund", "10.84"));
        Assert.Contains("The amount exceeds what is captured and not yet refunded", await AdminOrderAsync("refund", "95.01"));
        Assert.Contains("id=\"payment-status\">Refunded<", await AdminOrderAsync("refund", "95.00"));
        Assert.Equal(105.84m, LastOrder.RefundedAmount);
    }

    [Fact]
    public async Task Void_releases_an_authorization_and_is_refused_once_captured()
    {
        await AuthorizedOrderAsync();
        Assert.Contains("id=\"payment-status\">Voided<", await AdminOrderAsync("void"));

        // The first order emptied the cart, so a product is added before the second order is made.
        await PostAsync("/cart/add/2");
        await AuthorizedOrderAsync();
        await AdminOrderAsync("capture");
        Assert.Contains("Only an authorization not yet captured can be released", await AdminOrderAsync("void"));
        Assert.Equal(PaymentStatus.Paid, LastOrder.PaymentStatus);
    }
}
