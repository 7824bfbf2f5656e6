/*
 * Exercises the plugin's admin side over HTTP on the in-memory host: installing and uninstalling,
 * the configuration page and its save rules, the debug log, the trial licence and the system
 * warnings. The checks compare the returned HTML with the host's DataStore. There, settings sit
 * under lowercase names prefixed by the settings class name, such as
 * sezzlehostedcheckoutsettings.merchantid. xUnit makes a new class instance, and so a new host,
 * for each test, so every test installs the plugin first.
 */
using Nop.Core.Domain.Payments;
using Xunit;

namespace SezzleHostedCheckout.Tests;

public class AdminTests : HostTest
{
    [Fact]
    public async Task Install_saves_settings_resources_and_activates_then_uninstall_removes_them()
    {
        await InstallAsync();
        // The plugin list links to the configure action by absolute URL. Install alone already
        // stores defaults such as TransactMode 2, which the configure page later shows selected as
        // AuthorizeAndCapture.
        var admin = await GetAsync("/Admin");
        Assert.Contains($"href=\"http://localhost/Admin/SezzleHostedCheckoutSettings/Configure\"", admin);
        Assert.Contains(Data.Settings, s => s.Name == "sezzlehostedcheckoutsettings.transactmode" && (int)s.Value == 2);
        Assert.True(Data.Resources.ContainsKey("Plugins.Payments.SezzleHostedCheckout.PaymentMethodDescription"));
        Assert.True(Data.Resources.ContainsKey("Admin.MelveVo.Plugin.Payments.SezzleHostedCheckout.MerchantId"));
        // Install adds the system name to both the active payment methods and the active widgets,
        // so the plugin serves as both.
        Assert.Contains(SystemName, Data.Settings.Single(s => s.Name == "paymentsettings.activepaymentmethodsystemnames").Value.ToJsonString());
        Assert.Contains(SystemName, Data.Settings.Single(s => s.Name == "widgetsettings.activewidgetsystemnames").Value.ToJsonString());

        // Uninstall must undo each step: every plugin setting and resource goes, and the name
        // leaves both lists. The list settings themselves stay, or Single would throw.
        await PostAsync("/Admin/Plugins/Uninstall");
        Assert.DoesNotContain(Data.Settings, s => s.Name.StartsWith("sezzlehostedcheckoutsettings."));
        Assert.DoesNotContain(Data.Resources.Keys, k => k.Contains("SezzleHostedCheckout"));
        Assert.DoesNotContain(SystemName, Data.Settings.Single(s => s.Name == "paymentsettings.activepaymentmethodsystemnames").Value.ToJsonString());
        Assert.DoesNotContain(SystemName, Data.Settings.Single(s => s.Name == "widgetsettings.activewidgetsystemnames").Value.ToJsonString());
    }

    [Fact]
    public async Task Configuration_page_shows_every_setting_zones_and_licence()
    {
        await InstallAsync();
        // Read right after a plain install, with no store scope and no serial number yet.
        var page = await GetAsync(Configure);
        foreach (var field in new[] { "MerchantId", "PublicKey", "CountryAPIModeId", "UseSandbox", "TransactModeId", "CreateOrderModeId", "SkipPaymentInfo",
                     "AdditionalFee", "AdditionalFeePercentage", "MinimumSubTotalAmount", "EnableOnShoppingCart", "EnableOnProductDetailsPage",
                     "EnableOnProductBox", "PromotionalMessageThemeId", "PromotionalMessageTypeId", "showDebugInfo", "SerialNumber" })
            Assert.Contains($"name=\"{field}\"", page);
        // The private key is checked through its password input rather than in the list of named
        // fields above.
        Assert.Contains("type=\"password\" id=\"PrivateKey\"", page);
        Assert.Contains("<option selected=\"selected\" value=\"2\">AuthorizeAndCapture</option>", page);
        Assert.Contains("<option value=\"3\">white</option>", page);
        Assert.Contains("<option value=\"cart_summary_totals_after\">", page);
        Assert.Contains("<option value=\"productdetails_essential_before\">", page);
        Assert.Contains("<option value=\"productbox_add_info_before\">", page);
        Assert.Contains("<label for=\"MerchantId\">Merchant ID</label>", page);
        // Without a serial number the licence shows Unregistered, and the trial end is 30 days
        // after today, in yyyy-MM-dd form.
        Assert.Contains("id=\"license-status\">Unregistered<", page);
        Assert.Contains("id=\"store-url\">http://127.0.0.1:5080/<", page);
        Assert.Contains($"id=\"trial-end\">{DateTime.UtcNow.AddDays(30):yyyy-MM-dd}<", page);
        Assert.Contains("notification-error\">Sezzle Hosted Checkout: trial version", page);
        // No store scope is chosen yet, so no per-store override checkboxes are rendered.
        Assert.DoesNotContain("_OverrideForStore", page);
    }

    [Fact]
    public async Task Saving_keeps_the_private_key_when_empty_rechecks_the_licence_refuses_invalid_values_and_honours_store_overrides()
    {
        // The first save stores shared-merchant. The second save sends the default merchant-0001
        // again, together with an empty private key and a serial padded with spaces.
        await InstallAndConfigureAsync(("MerchantId", "shared-merchant"));
        var page = await InstallAndConfigureAsync(("PrivateKey", ""), ("SerialNumber", " SN-1 "));
        Assert.Contains("notification-success\">The plugin has been saved.", page);
        Assert.Contains("id=\"license-status\">BadSerialNumber<", page);
        Assert.Contains("not valid for http://127.0.0.1:5080/", page);
        // An empty PrivateKey keeps the stored key instead of blanking it, and the serial is
        // stored trimmed. The serial check then fails for the store URL, giving BadSerialNumber.
        Assert.Equal("sz_pr_example", (string)Data.Settings.Single(s => s.Name == "sezzlehostedcheckoutsettings.privatekey").Value);
        Assert.Equal("SN-1", (string)Data.Settings.Single(s => s.Name == "sezzlehostedcheckoutsettings.serialnumber").Value);

        // One field that fails binding refuses the whole save. The field is listed as an error, no
        // success notice shows, and MerchantId keeps merchant-0001 instead of becoming refused.
        var refused = await InstallAndConfigureAsync(("AdditionalFee", "abc"), ("MerchantId", "refused"));
        Assert.Contains("<li>The value &#x27;abc&#x27; is not valid for Additional fee.</li>", refused);
        Assert.DoesNotContain("notification-success", refused);
        Assert.Equal("merchant-0001", (string)Data.Settings.Single(s => s.Name == "sezzlehostedcheckoutsettings.merchantid").Value);

        // Choosing store 1 as the scope makes the page offer an override checkbox per setting.
        // Saving with the box ticked writes a StoreId 1 row and leaves the StoreId 0 value
        // untouched.
        await GetAsync("/Admin/StoreScope/1");
        Assert.Contains("name=\"MerchantId_OverrideForStore\"", await GetAsync(Configure));
        await InstallAndConfigureAsync(("MerchantId", "store-merchant"), ("MerchantId_OverrideForStore", "true"));
        Assert.Equal("store-merchant", (string)Data.Settings.Single(s => s.Name == "sezzlehostedcheckoutsettings.merchantid" && s.StoreId == 1).Value);
        Assert.Equal("merchant-0001", (string)Data.Settings.Single(s => s.Name == "sezzlehostedcheckoutsettings.merchantid" && s.StoreId == 0).Value);
        Assert.Contains("name=\"MerchantId_OverrideForStore\" value=\"true\" checked=\"checked\"", await GetAsync(Configure));
        // The cart widget's script URL uses the store-level merchant id, so the store 1 value wins
        // over the default for this store.
        Assert.Contains("uuid=store-merchant", await GetAsync("/cart"));

        // Saving without the override field deletes the store 1 row. The posted value ignored is
        // not written at store 0 either, which keeps merchant-0001.
        await InstallAndConfigureAsync(("MerchantId", "ignored"));
        Assert.DoesNotContain(Data.Settings, s => s.Name == "sezzlehostedcheckoutsettings.merchantid" && s.StoreId == 1);
        Assert.Equal("merchant-0001", (string)Data.Settings.Single(s => s.Name == "sezzlehostedcheckoutsettings.merchantid").Value);
    }

    [Fact]
    public async Task Debug_log_downloads_the_plugin_lines_and_clears()
    {
        // Logging needs showDebugInfo. The log is cleared first so it holds only the lines of the
        // cart visit, among them the cart widget's total of 105.84.
        await InstallAndConfigureAsync(("showDebugInfo", "true"));
        await Client.GetAsync("/Admin/SezzleHostedCheckoutSettings/ClearLogFile");
        await GetAsync("/cart");
        var log = await Client.GetAsync("/Admin/SezzleHostedCheckoutSettings/GetLogFile");
        // The log comes back as a file download named log.txt.
        Assert.Equal("log.txt", log.Content.Headers.ContentDisposition.FileName);
        Assert.Contains("InvokeAsync Sezzle cart_summary_totals_after - orderTotalResult: 105.84", await log.Content.ReadAsStringAsync());

        await Client.GetAsync("/Admin/SezzleHostedCheckoutSettings/ClearLogFile");
        // After a second clear, the download body is empty.
        Assert.Empty(await GetAsync("/Admin/SezzleHostedCheckoutSettings/GetLogFile"));
    }

    [Fact]
    public async Task Extending_the_trial_shows_the_licence_server_refusal()
    {
        await InstallAsync();
        // ExtendTrial answers with a redirect, followed here to the page that carries the licence
        // server's refusal.
        var (_, page) = await FollowAsync(await Client.GetAsync("/Admin/SezzleHostedCheckoutSettings/ExtendTrial"));
        Assert.Contains("notification-error\">The trial of MelveVo.Payments.SezzleHostedCheckout for http://127.0.0.1:5080/ cannot be extended.", page);
        Assert.DoesNotContain("notification-success", page);
    }

    [Fact]
    public async Task System_warnings_list_the_licence_message()
    {
        await InstallAsync();
        Assert.Contains("warning-CopyrightRemovalKey\">MelveVo.Payments.SezzleHostedCheckout - Sezzle Hosted Checkout: trial version", await GetAsync("/Admin/SystemWarnings"));

        // Moving the stored trial start 31 days back puts it past the 30-day trial, so the warning
        // changes to the ended message.
        DateTrialBack(31);
        Assert.Contains("the trial period ended on", await GetAsync("/Admin/SystemWarnings"));
    }
}
