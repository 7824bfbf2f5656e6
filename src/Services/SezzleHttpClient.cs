/*
 * Wraps the Sezzle v2 gateway REST API for a nopCommerce payment plugin: it creates hosted
 * checkout sessions, reads orders, and captures, refunds and releases authorized orders. Each
 * public call builds its URL from GetBaseApi, gets a bearer token through GetAuthTokenAsync, sends
 * a JSON request built by BuildRequest, and turns a non-success status into a NopException
 * carrying text from GetResponseError. Tokens live in a static, process-wide cache keyed by
 * country mode, sandbox flag and public key, and one static semaphore serializes token requests so
 * concurrent callers share a single fresh token. Each call gathers its diagnostic text in its own
 * StringBuilder, which reaches the logger only when debug output is enabled in settings.
 */
using System.Collections.Concurrent;
using System.Net.Http.Headers;
using System.Text;
using MelveVo.Plugin.Payments.SezzleHostedCheckout.Domain;
using MelveVo.Plugin.Payments.SezzleHostedCheckout.Extentions;
using MelveVo.Plugin.Payments.SezzleHostedCheckout.Payload;
using Microsoft.Net.Http.Headers;
using Newtonsoft.Json;
using Nop.Core;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Directory;
using Nop.Services.Directory;
using Nop.Services.Payments;

namespace MelveVo.Plugin.Payments.SezzleHostedCheckout.Services;

public class SezzleHttpClient
{
    private readonly HttpClient _httpClient;
    private readonly SezzleHostedCheckoutSettings _sezzleHostedCheckoutSettings;
    private readonly CurrencySettings _currencySettings;
    private readonly ICurrencyService _currencyService;
    private readonly IStateProvinceService _stateProvinceService;
    private readonly ICountryService _countryService;
    /// <summary>
    /// Read once in the constructor, so changing the debug setting later does not affect an
    /// instance that already exists.
    /// </summary>
    private readonly bool _showLogging;
    private readonly ZENDATRALogger? _zendatraLogger;
    /// <summary>
    /// Shared by every instance in the process. Each entry holds a token and the UTC moment after
    /// which it must no longer be reused; that moment is already moved earlier by
    /// ParseExpirationDate. Entries are written only by RequestAuthTokenAsync and are overwritten
    /// rather than removed when they expire.
    /// </summary>
    private static readonly ConcurrentDictionary<string, (string Token, DateTime ExpiresAtUtc)> TokenCache = new();
    /// <summary>
    /// Initial and maximum count of 1, so at most one token request runs at a time across all
    /// instances, even for different cache keys.
    /// </summary>
    private static readonly SemaphoreSlim TokenSemaphore = new(1, 1);

    public SezzleHttpClient(HttpClient client,
        SezzleHostedCheckoutSettings sezzleHostedCheckoutSettings, CurrencySettings currencySettings,
        ICurrencyService currencyService, IStateProvinceService stateProvinceService, ICountryService countryService,
        ZENDATRALogger zendatraLogger)
    {
        // Set on the injected client itself, so the 20-second limit and the Accept header below
        // also apply to the authentication POST, which does not go through BuildRequest.
        client.Timeout = TimeSpan.FromSeconds(20);
        client.DefaultRequestHeaders.Add(HeaderNames.Accept, MimeTypes.ApplicationJson);

        _httpClient = client;
        _sezzleHostedCheckoutSettings = sezzleHostedCheckoutSettings;
        _showLogging = _sezzleHostedCheckoutSettings.showDebugInfo;
        _currencySettings = currencySettings;
        _currencyService = currencyService;
        _stateProvinceService = stateProvinceService;
        _countryService = countryService;
        _zendatraLogger = zendatraLogger;
    }

    /// <summary>
    /// Does nothing unless debug output is on and a logger was supplied. Callers also check
    /// _showLogging before calling, so the check here is only a second guard.
    /// </summary>
    private async Task LogAsync(string message)
    {
        if (!_showLogging || _zendatraLogger is null)
            return;

        await _zendatraLogger.LogMessageAsync(message);
    }

    /// <summary>
    /// Every authenticated call builds its message here. The caller owns the returned message and
    /// disposes it with a using declaration. Each call creates a new GUID idempotency key, so two
    /// separate calls to a capture, refund or release method send different keys. A null content
    /// leaves the request without a body, as for the GET order lookup.
    /// </summary>
    private HttpRequestMessage BuildRequest(HttpMethod method, string endpoint, string token,
        bool includeIdempotencyKey = false, string? content = null)
    {
        var request = new HttpRequestMessage(method, endpoint);
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);

        if (includeIdempotencyKey)
            request.Headers.Add("Sezzle-Idempotency-Key", Guid.NewGuid().ToString());

        if (content is not null)
            request.Content = new StringContent(content, Encoding.UTF8, MimeTypes.ApplicationJson);

        return request;
    }

    /// <summary>
    /// Asynchronously retrieves the ISO currency code for the primary currency used by the store.
    /// </summary>
    /// <returns>A task that represents the asynchronous operation. The task result contains the three-letter ISO currency code
    /// (such as "USD" or "EUR") of the store's primary currency, or null if no primary currency is set.</returns>
    public async Task<string> GetPrimaryStoreCurrencyCodeAsync()
    {
        // Returns null when the configured primary currency id matches no currency; capture,
        // refund and release then send a null currency.
        var storeCurrency = await _currencyService.GetCurrencyByIdAsync(_currencySettings.PrimaryStoreCurrencyId);
        return storeCurrency?.CurrencyCode;
    }

    /// <summary>
    /// Gets the order details from Sezzle for the specified order UUID.
    /// </summary>
    public async Task<ObtainOrderResponse?> GetOrderFromSezzleAsync(string referenceId)
    {
        // The order reference is placed directly into the path after the base URL.
        var url = $"{GetBaseApi(_sezzleHostedCheckoutSettings)}/order/{referenceId}";

        var stringBuilder = new StringBuilder();

        if (_showLogging)
            stringBuilder.AppendLine($"URI: {url}");

        try
        {
            // A failure to get a token lands in the catch below and is logged together with the
            // URI.
            var token = await GetAuthTokenAsync(_sezzleHostedCheckoutSettings);

            using var request = BuildRequest(HttpMethod.Get, url, token);

            var response = await _httpClient.SendAsync(request);
            var content = await response.Content.ReadAsStringAsync();

            if (_showLogging)
                stringBuilder.AppendLine($"Response: {content}");

            if (_showLogging)
                await LogAsync(stringBuilder.ToString());

            // A non-success status gives null rather than an exception, unlike the capture, refund
            // and release calls. A body that fails to deserialize throws into the catch instead.
            return response.IsSuccessStatusCode ? JsonConvert.DeserializeObject<ObtainOrderResponse>(content) : null;
        }
        catch (Exception e)
        {
            if (_showLogging)
                stringBuilder.AppendLine($"Error obtaining sezzle order information: {e.Message}");

            if (_showLogging)
                await LogAsync(stringBuilder.ToString());

            // Rethrows the inner exception when one exists, otherwise the caught exception itself.
            // The log line above records only the outer message.
            throw e.InnerException ?? e;
        }
    }

    /// <summary>
    /// Asynchronously builds an address payload object from the specified address, including street, city, state, country, postal code, and phone number.
    /// </summary>
    /// <param name="address">The address to convert into an address payload. Can be null; in this case, null values will be assigned to all fields.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains an AddressPayload object with contact and location details derived from the specified address.</returns>
    public async Task<AddressPayload> GetAddressPayloadAsync(Address address)
    {
        // The result of both lookups is used with null-conditional access, so a missing state or
        // country leaves only that field null.
        var state = await _stateProvinceService.GetStateProvinceByAddressAsync(address);
        var country = await _countryService.GetCountryByAddressAsync(address);

        return new AddressPayload
        {
            Name = address?.FirstName + " " + address?.LastName,
            Street = address?.Address1,
            Street2 = address?.Address2,
            City = address?.City,
            State = state?.Abbreviation,
            CountryCode = country?.TwoLetterIsoCode,
            PostalCode = address?.ZipPostalCode,
            PhoneNumber = address?.PhoneNumber
        };
    }

    /// <summary>
    /// Asynchronously creates a checkout session and retrieves its checkout URL and session identifier.
    /// </summary>
    /// <param name="obtainSessionRequest">The request object containing the details required to initiate the checkout session, such as order and customer information.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains the checkout URL and the session UUID if the request succeeds; otherwise, throws a NopException with an error message.</returns>
    public async Task<(string CheckoutUrl, string SessionUuid)> GetCheckoutUrlAsync(
        ObtainSessionRequest obtainSessionRequest)
    {
        var url = $"{GetBaseApi(_sezzleHostedCheckoutSettings)}/session";

        var stringBuilder = new StringBuilder();

        if (_showLogging)
            stringBuilder.AppendLine($"URI: {url}");

        try
        {
            var authToken = await GetAuthTokenAsync(_sezzleHostedCheckoutSettings);
            // Serialized before the request is built, so the payload text can be logged exactly as
            // it is sent.
            var payload = JsonConvert.SerializeObject(obtainSessionRequest);

            if (_showLogging)
                stringBuilder.AppendLine($"Payload: {payload}");

            using var request = BuildRequest(HttpMethod.Post, url, authToken, content: payload);

            var response = await _httpClient.SendAsync(request);

            var result = await response.Content.ReadAsStringAsync();

            if (_showLogging)
                stringBuilder.AppendLine($"Response: {result}");

            // After logging, the NopException thrown here is caught by the catch below as well.
            // That catch appends an "Error" line and logs the whole builder a second time. Because
            // a NopException built from a message has no inner exception, it is rethrown
            // unchanged.
            if (!response.IsSuccessStatusCode)
            {
                var error = GetResponseError(response, result);
                if (_showLogging)
                    stringBuilder.AppendLine($"Error: {error}");
                if (_showLogging)
                    await LogAsync(stringBuilder.ToString());

                throw new NopException(error);
            }

            var sessionDetails = JsonConvert.DeserializeObject<ObtainSessionResponse>(result);
            // Both values come from the nested order details. Either one missing or blank is
            // rejected below after the response is logged.
            var checkoutUrl = sessionDetails?.OrderDetails?.CheckoutUrl;
            var sessionUuid = sessionDetails?.OrderDetails?.Uuid;

            if (_showLogging)
                stringBuilder.AppendLine($"CheckoutURL: {checkoutUrl} session_uuid: {sessionUuid}");

            if (_showLogging)
                await LogAsync(stringBuilder.ToString());

            if (string.IsNullOrWhiteSpace(checkoutUrl) || string.IsNullOrWhiteSpace(sessionUuid))
                throw new NopException("Sezzle checkout session response is missing checkout details.");

            return (checkoutUrl, sessionUuid);
        }
        catch (Exception e)
        {
            if (_showLogging)
                stringBuilder.AppendLine($"Error: {e.Message}");
            if (_showLogging)
                await LogAsync(stringBuilder.ToString());

            throw e.InnerException ?? e;
        }
    }

    /// <summary>
    /// Requests a capture of an authorized transaction.
    /// </summary>
    public async Task<bool> CapturePaymentAsync(SezzleHostedCheckoutSettings sezzleHostedCheckoutSettings,
        CapturePaymentRequest capturePaymentRequest)
    {
        // The capture targets the order by its authorization transaction id. The amount is the
        // full order total, converted to cents by the extension method.
        var url = $"{GetBaseApi(sezzleHostedCheckoutSettings)}/order/{capturePaymentRequest.Order.AuthorizationTransactionId}/capture";
        var stringBuilder = new StringBuilder();

        if (_showLogging)
            stringBuilder.AppendLine($"URI: {url}");

        var obtainCaptureRequest = new ObtainCaptureRequest
        {
            CaptureAmount = new PricePayload
            {
                AmountInCents = capturePaymentRequest.Order.OrderTotal.ConvertToCents(),
                Currency = await GetPrimaryStoreCurrencyCodeAsync()
            }
        };

        try
        {
            var token = await GetAuthTokenAsync(sezzleHostedCheckoutSettings);
            var payload = JsonConvert.SerializeObject(obtainCaptureRequest);

            if (_showLogging)
                stringBuilder.AppendLine($"Payload: {payload}");

            using var request = BuildRequest(HttpMethod.Post, url, token, includeIdempotencyKey: true, content: payload);

            var response = await _httpClient.SendAsync(request);
            var result = await response.Content.ReadAsStringAsync();

            if (_showLogging)
                stringBuilder.AppendLine($"Response: {result}");

            // Here and in the refund and release methods, a failed status throws before the
            // success lines are logged. Only the catch block writes the log in that case.
            if (!response.IsSuccessStatusCode)
            {
                var error = GetResponseError(response, result);
                throw new NopException(error);
            }

            if (_showLogging)
                stringBuilder.AppendLine($"Success: {response.IsSuccessStatusCode}");

            if (_showLogging)
                await LogAsync(stringBuilder.ToString());

            // Every non-success status throws above, so this always returns true. Failures reach
            // the caller as exceptions, never as false.
            return response.IsSuccessStatusCode;
        }
        catch (Exception e)
        {
            if (_showLogging)
                stringBuilder.AppendLine($"Error: {e.Message}");

            if (_showLogging)
                await LogAsync(stringBuilder.ToString());

            throw e.InnerException ?? e;
        }
    }

    /// <summary>
    /// Requests a refund for a previously captured transaction.
    /// </summary>
    public async Task<bool> RefundPaymentAsync(SezzleHostedCheckoutSettings sezzleHostedCheckoutSettings,
        RefundPaymentRequest refundPaymentRequest)
    {
        // The refund targets the capture transaction id rather than the authorization id. It sends
        // AmountToRefund rather than the order total, so the amount can be smaller than the order.
        var url = $"{GetBaseApi(sezzleHostedCheckoutSettings)}/order/{refundPaymentRequest.Order.CaptureTransactionId}/refund";
        var stringBuilder = new StringBuilder();

        if (_showLogging)
            stringBuilder.AppendLine($"URI: {url}");

        var obtainRefundRequest = new ObtainRefundRequest
        {
            AmountInCents = refundPaymentRequest.AmountToRefund.ConvertToCents(),
            Currency = await GetPrimaryStoreCurrencyCodeAsync()
        };

        try
        {
            var token = await GetAuthTokenAsync(sezzleHostedCheckoutSettings);
            var payload = JsonConvert.SerializeObject(obtainRefundRequest);

            if (_showLogging)
                stringBuilder.AppendLine($"Payload: {payload}");

            using var request = BuildRequest(HttpMethod.Post, url, token, includeIdempotencyKey: true, content: payload);

            var response = await _httpClient.SendAsync(request);
            var result = await response.Content.ReadAsStringAsync();

            if (_showLogging)
                stringBuilder.AppendLine($"Response: {result}");

            if (!response.IsSuccessStatusCode)
            {
                var error = GetResponseError(response, result);
                throw new NopException(error);
            }

            if (_showLogging)
                stringBuilder.AppendLine($"Success: {response.IsSuccessStatusCode}");

            if (_showLogging)
                await LogAsync(stringBuilder.ToString());

            return response.IsSuccessStatusCode;
        }
        catch (Exception e)
        {
            if (_showLogging)
                stringBuilder.AppendLine($"Error: {e.Message}");

            if (_showLogging)
                await LogAsync(stringBuilder.ToString());

            throw e.InnerException ?? e;
        }
    }

    /// <summary>
    /// Requests a void for an authorized transaction before capture.
    /// </summary>
    public async Task<bool> VoidPaymentAsync(SezzleHostedCheckoutSettings sezzleHostedCheckoutSettings,
        VoidPaymentRequest voidPaymentRequest)
    {
        // The release targets the authorization id and sends the full order total. Its body uses
        // the flat refund request shape (AmountInCents and Currency at the top level) rather than
        // the nested CaptureAmount used by capture.
        var url = $"{GetBaseApi(sezzleHostedCheckoutSettings)}/order/{voidPaymentRequest.Order.AuthorizationTransactionId}/release";
        var stringBuilder = new StringBuilder();

        if (_showLogging)
            stringBuilder.AppendLine($"URI: {url}");

        var obtainVoidRequest = new ObtainRefundRequest
        {
            AmountInCents = voidPaymentRequest.Order.OrderTotal.ConvertToCents(),
            Currency = await GetPrimaryStoreCurrencyCodeAsync()
        };

        try
        {
            var token = await GetAuthTokenAsync(sezzleHostedCheckoutSettings);
            var payload = JsonConvert.SerializeObject(obtainVoidRequest);

            if (_showLogging)
                stringBuilder.AppendLine($"Payload: {payload}");

            using var request = BuildRequest(HttpMethod.Post, url, token, includeIdempotencyKey: true, content: payload);

            var response = await _httpClient.SendAsync(request);
            var result = await response.Content.ReadAsStringAsync();

            if (_showLogging)
                stringBuilder.AppendLine($"Response: {result}");

            if (!response.IsSuccessStatusCode)
            {
                var error = GetResponseError(response, result);

                throw new NopException(error);
            }

            if (_showLogging)
                stringBuilder.AppendLine($"Success: {response.IsSuccessStatusCode}");

            if (_showLogging)
                await LogAsync(stringBuilder.ToString());

            return response.IsSuccessStatusCode;
        }
        catch (Exception e)
        {
            if (_showLogging)
                stringBuilder.AppendLine($"Error: {e.Message}");

            if (_showLogging)
                await LogAsync(stringBuilder.ToString());

            throw e.InnerException ?? e;
        }
    }

    /// <summary>
    /// Asynchronously retrieves an authentication token using the configured public and private keys, reusing a cached token while it is still valid.
    /// </summary>
    /// <returns>A task that represents the asynchronous operation. The task result contains the authentication token as a string.</returns>
    public async Task<string> GetAuthTokenAsync(SezzleHostedCheckoutSettings sezzleHostedCheckoutSettings)
    {
        var cacheKey = GetTokenCacheKey(sezzleHostedCheckoutSettings);
        // Fast path without the semaphore: a cached, unexpired token is returned at once.
        if (TryGetCachedToken(cacheKey, out var cachedToken))
            return cachedToken;

        await TokenSemaphore.WaitAsync();
        try
        {
            // Checked again after the wait because another caller may have stored a token while
            // this one was waiting. Without this check, every queued caller would request its own
            // new token.
            if (TryGetCachedToken(cacheKey, out cachedToken))
                return cachedToken;

            return await RequestAuthTokenAsync(sezzleHostedCheckoutSettings, cacheKey);
        }
        finally
        {
            // Released in finally, so a failed token request does not leave later callers blocked.
            TokenSemaphore.Release();
        }
    }

    /// <summary>
    /// Called only while TokenSemaphore is held. It posts the key pair with PostAsync directly,
    /// without an Authorization header.
    /// </summary>
    private async Task<string> RequestAuthTokenAsync(SezzleHostedCheckoutSettings sezzleHostedCheckoutSettings,
        string cacheKey)
    {
        var url = $"{GetBaseApi(sezzleHostedCheckoutSettings)}/authentication";
        var obtainAuthTokenRequest = new ObtainAuthTokenRequest
        {
            PublicKey = sezzleHostedCheckoutSettings.PublicKey,
            PrivateKey = sezzleHostedCheckoutSettings.PrivateKey
        };

        var stringBuilder = new StringBuilder();

        if (_showLogging)
            stringBuilder.AppendLine($"URI: {url}");

        var tokenResult = "";
        string? token = null;

        try
        {
            var stringContent = new StringContent(JsonConvert.SerializeObject(obtainAuthTokenRequest),
                Encoding.UTF8, MimeTypes.ApplicationJson);
            var response = await _httpClient.PostAsync(url, stringContent);
            // The body is read before EnsureSuccessStatusCode so that the catch block can still
            // extract error messages from a failed response.
            tokenResult = await response.Content.ReadAsStringAsync();
            response.EnsureSuccessStatusCode();

            var authDetails = JsonConvert.DeserializeObject<ObtainAuthTokenResponse>(tokenResult);
            token = authDetails?.Token;

            if (_showLogging)
                stringBuilder.AppendLine($"Token Found: {!string.IsNullOrWhiteSpace(token)}");

            if (_showLogging)
                await LogAsync(stringBuilder.ToString());

            // Only a non-blank token is cached. A null or blank token is still returned to the
            // caller and will be requested again on the next call.
            if (!string.IsNullOrWhiteSpace(token))
                TokenCache[cacheKey] = (token, ParseExpirationDate(authDetails?.ExpirationDate));

            return token;
        }
        catch (Exception e)
        {
            // If a body was read, its extracted error text becomes the message of a plain
            // Exception, and that text is logged under the "Success" label. If nothing was read
            // (for example, a timeout before any response), the original or inner exception is
            // rethrown. A body that is not an error array is used raw, as GetResponseError returns
            // it unchanged.
            token = "";
            if (!string.IsNullOrWhiteSpace(tokenResult))
                token = GetResponseError(tokenResult);

            if (_showLogging)
                stringBuilder.AppendLine($"Success: {token}");

            if (_showLogging)
                stringBuilder.AppendLine($"Error: {e.Message}");

            if (_showLogging)
                await LogAsync(stringBuilder.ToString());

            if (string.IsNullOrWhiteSpace(token))
                throw e.InnerException ?? e;

            throw new Exception(token);
        }
    }

    /// <summary>
    /// Retrieves the appropriate base API URL based on the specified country API mode and sandbox usage settings.
    /// </summary>
    /// <returns>A string containing the base API URL corresponding to the selected country API mode and sandbox usage.</returns>
    private string GetBaseApi(SezzleHostedCheckoutSettings sezzleHostedCheckoutSettings)
    {
        // Only the sandbox flag changes which of the two hosts is returned.
        var isSandbox = sezzleHostedCheckoutSettings.UseSandbox;

        if (sezzleHostedCheckoutSettings.CountryAPIMode == CountryAPIMode.USA_CA)
            return isSandbox ? "https://sandbox.gateway.sezzle.com/v2" : "https://gateway.sezzle.com/v2";

        return isSandbox ? "https://sandbox.gateway.sezzle.com/v2" : "https://gateway.sezzle.com/v2";
    }

    /// <summary>
    /// Extracts and compiles error messages from an HTTP response message and its content.
    /// </summary>
    /// <returns>A string containing one or more error messages extracted from the HTTP response. If no error messages are found, returns a default message indicating the status code and reason phrase.</returns>
    private string GetResponseError(HttpResponseMessage httpResponseMessage, string content)
    {
        // Messages from the body take priority. For example, a 401 with an empty body or an empty
        // array gives "Error (401): Unauthorized".
        var error = GetResponseError(content);
        if (!string.IsNullOrWhiteSpace(error))
            return error;

        return $"Error ({(int)httpResponseMessage.StatusCode}): {httpResponseMessage.ReasonPhrase}";
    }

    /// <summary>
    /// Returns a string containing error messages extracted from a JSON-formatted response string.
    /// </summary>
    /// <returns>A string with error messages joined by line breaks if the response contains recognized error information; otherwise, the original response string.</returns>
    private string GetResponseError(string content)
    {
        // An empty result lets the caller fall back to the status line.
        if (string.IsNullOrWhiteSpace(content))
            return "";

        try
        {
            // Expects a JSON array of objects with a message. An object, plain text or other
            // non-array body throws and returns the raw content. The literal "null" deserializes
            // to null, fails on ToList, and is also returned as is. An empty array "[]" joins to
            // "", which makes the caller use the status line.
            var result = JsonConvert.DeserializeObject<IEnumerable<ErrorPayload>>(content)!.ToList();
            return string.Join(Environment.NewLine, result.Select(e => e.Message));
        }
        catch
        {
            return content;
        }
    }

    /// <summary>
    /// Leaves token null and returns false both for a missing key and for an expired entry. An
    /// entry counts as valid only while the current UTC time is strictly before its stored expiry.
    /// </summary>
    private static bool TryGetCachedToken(string cacheKey, out string token)
    {
        token = null;
        if (!TokenCache.TryGetValue(cacheKey, out var cachedToken))
            return false;

        if (DateTime.UtcNow >= cachedToken.ExpiresAtUtc)
            return false;

        token = cachedToken.Token;
        return true;
    }

    /// <summary>
    /// Subtracts 60 seconds so a token is renewed a minute before the stated expiry. For example,
    /// an expiry 15 minutes ahead is reused for 14 minutes. A null or unparseable value gives 10
    /// minutes from now.
    /// </summary>
    private static DateTime ParseExpirationDate(string expirationDate)
    {
        if (DateTimeOffset.TryParse(expirationDate, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.RoundtripKind, out var expiresAt))
            return expiresAt.UtcDateTime.AddSeconds(-60);

        return DateTime.UtcNow.AddMinutes(10);
    }

    /// <summary>
    /// The key includes the public key but not the private key, so a change to the private key
    /// alone keeps using the cached token until it expires. Sandbox and production tokens are kept
    /// apart.
    /// </summary>
    private static string GetTokenCacheKey(SezzleHostedCheckoutSettings sezzleHostedCheckoutSettings) =>
        $"{sezzleHostedCheckoutSettings.CountryAPIMode}:{sezzleHostedCheckoutSettings.UseSandbox}:{sezzleHostedCheckoutSettings.PublicKey}";
}
