/*
 * Defines the bodies for opening a hosted checkout session and for reading an order back. The
 * request carries cancel and complete URLs, the customer and the order with its items and amounts.
 * The response gives the order's uuid and the checkout_url for the shopper. The GET order response
 * returns the reference_id together with the authorization: approval flag, expiry and approved
 * amount.
 */
using Newtonsoft.Json;

namespace MelveVo.Plugin.Payments.SezzleHostedCheckout.Payload;

public class OrderPayload
{
    [JsonProperty("intent")]
    public string Intent { get; set; }

    [JsonProperty("reference_id")]
    public string ReferenceId { get; set; }

    [JsonProperty("description")]
    public string OrderDescription { get; set; }

    /// <summary>
    /// A bool is always written, so false is sent explicitly rather than left out.
    /// </summary>
    [JsonProperty("requires_shipping_info")]
    public bool RequiresShippingInfo { get; set; }

    /// <summary>
    /// With default Newtonsoft settings, an unset list is written as JSON null, not as an empty
    /// array.
    /// </summary>
    [JsonProperty("items")]
    public List<ItemPayload> Items { get; set; }

    [JsonProperty("discounts")]
    public List<DiscountPayload> Discounts { get; set; }

    /// <summary>
    /// Shipping, tax and the overall order amount each use the same cents-and-currency shape as the
    /// items.
    /// </summary>
    [JsonProperty("shipping_amount")]
    public PricePayload ShippingAmount { get; set; }

    [JsonProperty("tax_amount")]
    public PricePayload TaxAmount { get; set; }

    [JsonProperty("order_amount")]
    public PricePayload OrderAmount { get; set; }
}

/// <summary>
/// POST /session
/// </summary>
public class ObtainSessionRequest
{
    [JsonProperty("cancel_url")]
    public CallbackPayload CheckoutCancelUrl { get; set; }

    [JsonProperty("complete_url")]
    public CallbackPayload CheckoutCompleteUrl { get; set; }

    [JsonProperty("customer")]
    public CustomerPayload CustomerDetails { get; set; }

    [JsonProperty("order")]
    public OrderPayload OrderDetails { get; set; }
}

/// <summary>
/// Only the nested order's uuid and checkout_url are read from the session response.
/// </summary>
public class ObtainSessionResponse
{
    [JsonProperty("order")]
    public SessionOrderPayload OrderDetails { get; set; }
}

public class SessionOrderPayload
{
    [JsonProperty("uuid")]
    public string Uuid { get; set; }

    [JsonProperty("checkout_url")]
    public string CheckoutUrl { get; set; }
}

/// <summary>
/// GET /order/{order_uuid}
/// </summary>
public class ObtainOrderResponse
{
    [JsonProperty("uuid")]
    public string Uuid { get; set; }

    /// <summary>
    /// Same wire name as OrderPayload.ReferenceId, so it can be compared with the reference sent
    /// when the session was opened.
    /// </summary>
    [JsonProperty("reference_id")]
    public string ReferenceId { get; set; }

    [JsonProperty("authorization")]
    public AuthorizationPayload Authorization { get; set; }
}

public class AuthorizationPayload
{
    [JsonProperty("approved")]
    public bool Approved { get; set; }

    [JsonProperty("expiration")]
    public string Expiration { get; set; }

    /// <summary>
    /// Approved amount in cents. The localized InvalidAmountFormat message reports an order total
    /// that differs from this amount.
    /// </summary>
    [JsonProperty("authorization_amount")]
    public PricePayload AuthorizationAmount { get; set; }
}
