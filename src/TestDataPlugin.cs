/*
 * Works out the plugin's licence state and caches it in _status for the life of the instance. The
 * first call stores a trial start in the settings if none is there yet. It then asks the licence
 * server's "register" action about the saved serial number, and falls back to the 30-day trial.
 * The message and the trial end date both derive from that state. RefreshRegisterAsync forces a
 * new check, and RenewTrialPeriodAsync asks the server for an extension, restarting the trial
 * clock on success. Server errors and a debug trace collect in the instance for the caller to
 * show.
 */
using System.Text;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using Nop.Core;
using Nop.Services.Configuration;

namespace MelveVo.Plugin.Payments.SezzleHostedCheckout;

/// <summary>
/// The licence client: a 30-day trial from first use, then a serial number the licence server accepts for the store URL
/// </summary>
public class TestDataPlugin
{
    #region Fields

    private const int TrialDays = 30;
    /// <summary>
    /// Kept through ISettingService with the default store id 0, so one trial start serves all
    /// stores.
    /// </summary>
    private const string TrialStartKey = "melvevo.sezzlehostedcheckout.trialstart";

    private readonly ISettingService _settingService;
    private readonly IStoreContext _storeContext;
    private readonly IWebHelper _webHelper;
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly IConfiguration _configuration;
    private readonly List<string> _errors = new();
    /// <summary>
    /// Appended to on every server call. No shown member clears it, so it grows for the life of the
    /// instance.
    /// </summary>
    private readonly StringBuilder _debug = new();
    /// <summary>
    /// Null means not yet checked. The first GetLicenseStatusAsync fills it, and later calls return
    /// it without asking the server again.
    /// </summary>
    private LicenseStatus? _status;

    #endregion

    #region Ctor

    public TestDataPlugin(ISettingService settingService, IStoreContext storeContext, IWebHelper webHelper,
        IHttpClientFactory httpClientFactory, IConfiguration configuration)
    {
        _settingService = settingService;
        _storeContext = storeContext;
        _webHelper = webHelper;
        _httpClientFactory = httpClientFactory;
        _configuration = configuration;
    }

    #endregion

    #region Utilities

    private DateTime GetTrialStart()
    {
        // When the key is missing, the default is now, so the trial looks like it has just begun.
        return _settingService.GetSettingByKey(TrialStartKey, DateTime.UtcNow);
    }

    /// <summary>
    /// Asks the licence server; true when it accepts
    /// </summary>
    private async Task<bool> AskLicenceServerAsync(string action, string serialNumber)
    {
        // A trailing slash on the configured base is dropped, so a base ending in "/api/" gives
        // ".../api/register". If the key is missing, the URL is only "/register". With no base
        // address, HttpClient rejects that and the catch below records the error.
        var url = $"{_configuration["LicenseServer:Address"]?.TrimEnd('/')}/{action}";
        // Newtonsoft keeps the anonymous members' names, giving
        // {"product":…,"serialNumber":…,"storeUrl":…}.
        var payload = JsonConvert.SerializeObject(new { product = PluginLog.SystemName, serialNumber, storeUrl = await GetStoreUrlAsync() });
        _debug.AppendLine($"Licence server: {url} {payload}");
        try
        {
            var response = await _httpClientFactory.CreateClient().PostAsync(url, new StringContent(payload, Encoding.UTF8, MimeTypes.ApplicationJson));
            var content = await response.Content.ReadAsStringAsync();
            _debug.AppendLine($"Answer ({(int)response.StatusCode}): {content}");
            // An empty body deserializes to null and counts as refused. A body that is not JSON
            // throws and is reported as unreachable.
            var answer = JsonConvert.DeserializeObject<LicenceAnswer>(content);
            if (response.IsSuccessStatusCode && answer?.Accepted == true)
                return true;

            // The server's own reasons are used when it gives any. Otherwise one message with the
            // HTTP status code is added.
            _errors.AddRange(answer?.Reasons?.Count > 0 ? answer.Reasons : new List<string> { $"The licence server refused ({(int)response.StatusCode})." });
        }
        catch (Exception ex)
        {
            _debug.AppendLine($"Error: {ex.Message}");
            _errors.Add($"The licence server could not be reached: {ex.Message}");
        }

        return false;
    }

    private class LicenceAnswer
    {
        public bool Accepted { get; set; }
        public List<string> Reasons { get; set; }
    }

    #endregion

    #region Methods

    public async Task<LicenseStatus> GetLicenseStatusAsync()
    {
        if (_status.HasValue)
            return _status.Value;

        // Only the first check ever writes the trial start, so the 30 days run from first use.
        if (_settingService.GetSettingByKey<DateTime?>(TrialStartKey) == null)
            await _settingService.SetSettingAsync(TrialStartKey, DateTime.UtcNow);

        var serialNumber = (await _settingService.LoadSettingAsync<SezzleHostedCheckoutSettings>()).SerialNumber;
        // For example, a trial that started 29 days ago still runs; one that started 30 or more
        // days ago does not.
        var trialRuns = DateTime.UtcNow < GetTrialStart().AddDays(TrialDays);

        // An accepted serial wins even after the trial. Otherwise an expired trial beats a bad
        // serial: with a serial the server refuses, 40 days in gives TrialExpired, while 10 days
        // in gives BadSerialNumber.
        if (!string.IsNullOrWhiteSpace(serialNumber) && await AskLicenceServerAsync("register", serialNumber))
            _status = LicenseStatus.Registered;
        else if (!trialRuns)
            _status = LicenseStatus.TrialExpired;
        else
            _status = string.IsNullOrWhiteSpace(serialNumber) ? LicenseStatus.Unregistered : LicenseStatus.BadSerialNumber;

        return _status.Value;
    }

    public async Task<string> GetMessageAboutLicenceAsync()
    {
        // A registered plugin gets an empty message. Any status not listed falls to the last arm.
        return await GetLicenseStatusAsync() switch
        {
            LicenseStatus.Registered => string.Empty,
            LicenseStatus.Unregistered => $"{PluginLog.PluginName}: trial version, the trial period ends on {GetTrialPeriodEnd()}.",
            LicenseStatus.BadSerialNumber => $"{PluginLog.PluginName}: the serial number is not valid for {await GetStoreUrlAsync()}; the trial period ends on {GetTrialPeriodEnd()}.",
            LicenseStatus.TrialExpired or LicenseStatus.Expired => $"{PluginLog.PluginName}: the trial period ended on {GetTrialPeriodEnd()}. Enter a serial number to go on taking payments.",
            _ => $"{PluginLog.PluginName}: the licence could not be checked, please contact support."
        };
    }

    public async Task<string> GetStoreUrlAsync()
    {
        var store = await _storeContext.GetCurrentStoreAsync();
        // The store's configured URL is used when it is set, trimmed. Otherwise the web helper's
        // current store location is used.
        return string.IsNullOrWhiteSpace(store?.Url) ? _webHelper.GetStoreLocation() : store.Url.Trim();
    }

    public string GetTrialPeriodEnd()
    {
        // Trial start plus 30 days, written as year-month-day. The start is taken in UTC.
        return GetTrialStart().AddDays(TrialDays).ToString("yyyy-MM-dd");
    }

    /// <summary>
    /// Checks the saved serial number again
    /// </summary>
    public async Task RefreshRegisterAsync()
    {
        // Both the cache and the old errors must be cleared first, or the cached state would come
        // back unchanged.
        _status = null;
        _errors.Clear();
        await GetLicenseStatusAsync();
    }

    /// <summary>
    /// Asks the licence server for 30 more days of trial
    /// </summary>
    public async Task<bool> RenewTrialPeriodAsync()
    {
        _errors.Clear();
        var serialNumber = (await _settingService.LoadSettingAsync<SezzleHostedCheckoutSettings>()).SerialNumber;
        // The serial number is sent even when blank, and the server decides.
        if (!await AskLicenceServerAsync("extend-trial", serialNumber))
            return false;

        // Restarts the 30 days from now. Clearing _status makes the next status call count from
        // this new start.
        await _settingService.SetSettingAsync(TrialStartKey, DateTime.UtcNow);
        _status = null;
        return true;
    }

    public string GetDebug() => _debug.ToString();

    public bool HasErrors() => _errors.Any();

    /// <summary>
    /// Hands out the list itself, so the caller sees later additions and clears.
    /// </summary>
    public IList<string> GetErrors() => _errors;

    #endregion
}
