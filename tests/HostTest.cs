/*
 * Base class for the plugin's integration tests: each instance starts the example host in memory
 * with a client that keeps cookies and does not follow redirects by itself. The configuration
 * points Proxy:Address and LicenseServer:Address at paths on the same host. The primary handler of
 * every HttpClientFactory client is the test server, so the plugin's outgoing calls are answered
 * inside the process. The helpers chain into the shopper's path: install and configure, select the
 * method, get the checkout link or place the order, then choose approve, decline or cancel and
 * follow the redirects back.
 */
using System.Net;
using System.Text.RegularExpressions;
using ExampleHost;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Http;
using Nop.Core.Domain.Orders;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SezzleHostedCheckout.Tests;

/// <summary>Drives the example host in memory; the plugin's outgoing calls reach its stand-ins through the test server.</summary>
public abstract class HostTest : WebApplicationFactory<Program>
{
    protected const string SystemName = "MelveVo.Payments.SezzleHostedCheckout";
    protected const string Configure = "/Admin/SezzleHostedCheckoutSettings/Configure";
    /// <summary>
    /// Cookies keep per-visitor state, such as the chosen payment method, between calls. With
    /// redirects not followed, tests can read Location headers and follow them with FollowAsync.
    /// </summary>
    protected readonly HttpClient Client;

    /// <summary>The Sezzle stand-in's clock; moved back, the authorizations it grants have already run out.</summary>
    protected class ShiftedClock : TimeProvider
    {
        /// <summary>
        /// Added to the real UTC time: zero leaves the clock as it is, and a negative value moves
        /// it into the past.
        /// </summary>
        public TimeSpan Shift;
        public override DateTimeOffset GetUtcNow() => base.GetUtcNow() + Shift;
    }

    protected readonly ShiftedClock Clock = new();

    protected HostTest()
    {
        // CreateClient starts the host, so each instance, and so each test, gets its own host and
        // data.
        Client = CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false, HandleCookies = true });
    }

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        builder.ConfigureAppConfiguration(c => c.AddInMemoryCollection(new Dictionary<string, string>
        {
            ["Proxy:Address"] = "http://localhost/sezzle",
            ["LicenseServer:Address"] = "http://localhost/licence"
        }));
        // Clock replaces the host's TimeProvider, and every client built by HttpClientFactory
        // sends through the in-memory server, so no request leaves the process.
        builder.ConfigureServices(s => s.AddSingleton<TimeProvider>(Clock).ConfigureAll<HttpClientFactoryOptions>(o =>
            o.HttpMessageHandlerBuilderActions.Add(b => b.PrimaryHandler = Server.CreateHandler())));
    }

    /// <summary>
    /// Resolved from the host's services on every access.
    /// </summary>
    protected DataStore Data => Services.GetRequiredService<DataStore>();

    /// <summary>
    /// The most recently added order; Last throws when there are no orders.
    /// </summary>
    protected Order LastOrder => Data.Orders.Last();

    protected async Task<string> GetAsync(string url) => await (await Client.GetAsync(url)).Content.ReadAsStringAsync();

    /// <summary>
    /// With no fields, an empty urlencoded body is posted.
    /// </summary>
    protected async Task<HttpResponseMessage> PostAsync(string url, params (string Name, string Value)[] form) =>
        await Client.PostAsync(url, new FormUrlEncodedContent(form.Select(f => new KeyValuePair<string, string>(f.Name, f.Value))));

    /// <summary>Follows redirects inside the host and gives the last page.</summary>
    protected async Task<(string Url, string Body)> FollowAsync(HttpResponseMessage response)
    {
        // Only 302 is followed. A relative Location is resolved against the URL that produced it,
        // and the final request URL is returned with its body.
        while (response.StatusCode == HttpStatusCode.Redirect)
            response = await Client.GetAsync(new Uri(response.RequestMessage.RequestUri, response.Headers.Location));
        return (response.RequestMessage.RequestUri.ToString(), await response.Content.ReadAsStringAsync());
    }

    /// <summary>
    /// Returns group 1 of the first match, or an empty string when nothing matches.
    /// </summary>
    protected static string Find(string body, string pattern) => Regex.Match(body, pattern).Groups[1].Value;

    protected Task InstallAsync() => PostAsync("/Admin/Plugins/Install");

    /// <summary>Installs the plugin and saves the configuration form: the stand-in's merchant keys, widgets on, and the given fields.</summary>
    protected async Task<string> InstallAndConfigureAsync(params (string Name, string Value)[] fields)
    {
        // Install runs on each call, so a test can reconfigure part-way through by calling this
        // again.
        await InstallAsync();
        var form = new Dictionary<string, string>
        {
            ["MerchantId"] = "merchant-0001", ["PublicKey"] = "sz_pub_example", ["PrivateKey"] = "sz_pr_example",
            ["CountryAPIModeId"] = "0", ["TransactModeId"] = "0", ["CreateOrderModeId"] = "2", ["AdditionalFee"] = "0",
            ["EnableOnShoppingCart"] = "true", ["WidgetZoneShoppingCart"] = "cart_summary_totals_after",
            ["EnableOnProductDetailsPage"] = "true", ["WidgetProductDetailsPage"] = "productdetails_essential_before",
            ["EnableOnProductBox"] = "true", ["WidgetProductBox"] = "productbox_add_info_before",
            ["PromotionalMessageThemeId"] = "1", ["PromotionalMessageTypeId"] = "1"
        };
        // A given field replaces the default of the same name or adds a new one; for example,
        // ("CreateOrderModeId", "0") switches to order-before-payment mode.
        foreach (var (name, value) in fields)
            form[name] = value;
        // Returns the body of the save response itself, where the validation errors and notices
        // appear.
        return await (await PostAsync(Configure, form.Select(f => (f.Key, f.Value)).ToArray())).Content.ReadAsStringAsync();
    }

    protected Task SelectSezzleAsync() => PostAsync("/checkout/paymentmethod", ("systemName", SystemName));

    /// <summary>Payment info step in order-after-payment mode: the link to the Sezzle checkout page.</summary>
    protected async Task<string> CheckoutUrlAsync()
    {
        await SelectSezzleAsync();
        // Returns an empty string when the page has no checkout link, for example on an empty cart
        // or in order-before-payment mode.
        return Find(await GetAsync("/checkout/paymentinfo"), "id=\"sezzle-checkout\" href=\"([^\"]+)\"");
    }

    /// <summary>Chooses approve, decline or cancel on the Sezzle stand-in's checkout page and follows the browser back.</summary>
    protected async Task<(string Url, string Body)> ChooseAsync(string checkoutUrl, string choice) =>
        await FollowAsync(await PostAsync($"{checkoutUrl}/{choice}"));

    /// <summary>Confirm step in order-before-payment mode: places the order; the browser goes to the Sezzle checkout page.</summary>
    protected async Task<string> PlaceOrderAsync()
    {
        await SelectSezzleAsync();
        // The confirm response is a redirect whose Location is the Sezzle checkout URL; the result
        // is null if the header is missing.
        return (await PostAsync("/checkout/confirm")).Headers.Location?.ToString();
    }

    protected async Task<string> AdminOrderAsync(string operation, string amount = null)
    {
        // The amount field is sent only when given, as for partial refunds.
        var form = amount == null ? Array.Empty<(string, string)>() : new[] { ("amount", amount) };
        return (await FollowAsync(await PostAsync($"/Admin/Order/{LastOrder.Id}/{operation}", form))).Body;
    }

    protected void DateTrialBack(int days)
    {
        // Replaces the stored trial start with now minus the given days, as a JSON node; 31 days
        // puts it past the 30-day trial.
        Data.Settings.RemoveAll(s => s.Name == "melvevo.sezzlehostedcheckout.trialstart");
        Data.Settings.Add(new Setting { Name = "melvevo.sezzlehostedcheckout.trialstart", Value = System.Text.Json.JsonSerializer.SerializeToNode(DateTime.UtcNow.AddDays(-days)) });
    }
}
