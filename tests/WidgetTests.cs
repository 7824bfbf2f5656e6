/*
 * Checks the Sezzle promotional widgets the plugin renders on the cart, product and catalog pages:
 * when they appear, how often the script loads, and the cents conversion behind their amounts.
 */
using MelveVo.Plugin.Payments.SezzleHostedCheckout.Extentions;
using System.Text.RegularExpressions;
using Xunit;

namespace SezzleHostedCheckout.Tests;

public class WidgetTests : HostTest
{
    /// <summary>
    /// The text is escaped so it counts literally, for example the dots and question mark in a URL.
    /// </summary>
    private static int Count(string body, string text) => Regex.Matches(body, Regex.Escape(text)).Count;

    [Fact]
    public async Task Widgets_load_the_script_once_and_show_amounts_in_cents()
    {
        await InstallAndConfigureAsync();
        var cart = await GetAsync("/cart");
        // One script tag per page. Theme and type ids of 1 render as dark and text.
        Assert.Equal(1, Count(cart, "<script src=\"https://widget.sezzle.com/v1/javascript/price-widget?uuid=merchant-0001\">"));
        Assert.Contains("document.sezzleConfig = { theme: \"dark\", type: \"text\" }", cart);
        // The 105.84 cart total goes out as 10584 cents.
        Assert.Contains("data-sezzle-amount=\"10584\" data-page-type=\"Cart Total\"", cart);

        var product = await GetAsync("/product/1");
        Assert.Equal(1, Count(product, "price-widget"));
        Assert.Contains("data-sezzle-amount=\"4000\" data-page-type=\"Product\" data-product-id=\"1\"", product);

        var catalog = await GetAsync("/");
        Assert.Equal(1, Count(catalog, "price-widget"));
        // Three product boxes get a message but share one script; 9.99 shows as 999.
        Assert.Equal(3, Count(catalog, "sezzle-promotional-message"));
        Assert.Contains("data-sezzle-amount=\"999\"", catalog);
    }

    [Fact]
    public async Task No_message_under_the_minimum_at_zero_price_or_for_grouped_products()
    {
        // With a minimum of 20, products 3, 6 and 2 show no message, covering the under-minimum,
        // zero-price and grouped cases, and one catalog box keeps its message.
        await InstallAndConfigureAsync(("MinimumSubTotalAmount", "20"));
        Assert.DoesNotContain("sezzle-promotional-message", await GetAsync("/product/3"));
        Assert.DoesNotContain("sezzle-promotional-message", await GetAsync("/product/6"));
        Assert.DoesNotContain("sezzle-promotional-message", await GetAsync("/product/2"));
        Assert.Equal(1, Count(await GetAsync("/"), "sezzle-promotional-message"));

        // The 105.84 cart is under 200, so the cart shows no message.
        await InstallAndConfigureAsync(("MinimumSubTotalAmount", "200"));
        Assert.DoesNotContain("sezzle-promotional-message", await GetAsync("/cart"));
    }

    [Fact]
    public async Task Widgets_need_a_merchant_id()
    {
        // Without a merchant id, nothing mentioning sezzle is rendered on the cart at all.
        await InstallAndConfigureAsync(("MerchantId", ""));
        Assert.DoesNotContain("sezzle", await GetAsync("/cart"));
    }

    /// <summary>
    /// Midpoints round away from zero. 1.005 is 100.5 cents, giving 101, and -1.005 gives -101.
    /// 0.125 is 12.5 cents, giving 13 where banker's rounding would give 12. 2.344 is 234.4 cents,
    /// giving 234.
    /// </summary>
    [Theory]
    [InlineData("1.005", 101)]
    [InlineData("-1.005", -101)]
    [InlineData("2.344", 234)]
    [InlineData("0.125", 13)]
    public void Amounts_convert_to_cents_rounding_midpoints_away_from_zero(string amount, int cents) =>
        Assert.Equal(cents, decimal.Parse(amount, System.Globalization.CultureInfo.InvariantCulture).ConvertToCents());
}
