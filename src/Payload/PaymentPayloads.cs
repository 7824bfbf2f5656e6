/*
 * Defines bodies for the authentication, capture, refund and release calls named in the summaries.
 */
using Newtonsoft.Json;

namespace MelveVo.Plugin.Payments.SezzleHostedCheckout.Payload;

/// <summary>
/// POST /authentication
/// </summary>
public class ObtainAuthTokenRequest
{
    [JsonProperty("public_key")]
    public string PublicKey { get; set; }

    [JsonProperty("private_key")]
    public string PrivateKey { get; set; }
}

public class ObtainAuthTokenResponse
{
    [JsonProperty("token")]
    public string Token { get; set; }

    /// <summary>
    /// The expiry is kept as the raw string. Nothing here parses it.
    /// </summary>
    [JsonProperty("expiration_date")]
    public string ExpirationDate { get; set; }
}

/// <summary>
/// POST /order/{order_uuid}/capture
/// </summary>
public class ObtainCaptureRequest
{
    [JsonProperty("capture_amount")]
    public PricePayload CaptureAmount { get; set; }
}

/// <summary>
/// POST /order/{order_uuid}/refund and /release
/// </summary>
public class ObtainRefundRequest
{
    /// <summary>
    /// Refund and release send cents and currency flat at the top level, while capture wraps a
    /// PricePayload under capture_amount.
    /// </summary>
    [JsonProperty("amount_in_cents")]
    public int AmountInCents { get; set; }

    [JsonProperty("currency")]
    public string Currency { get; set; }
}
