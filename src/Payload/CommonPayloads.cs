/*
 * Defines the JSON building blocks shared by Sezzle session and payment bodies, serialized with
 * Newtonsoft.Json. JsonProperty sets the snake_case wire names. PricePayload is the one money
 * type: items, discounts and the session's amounts all nest it. CustomerPayload nests
 * AddressPayload twice, once for billing and once for shipping.
 */
using Newtonsoft.Json;

namespace MelveVo.Plugin.Payments.SezzleHostedCheckout.Payload;

public class PricePayload
{
    /// <summary>
    /// Whole cents in an int: 12.34 in the store currency is sent as 1234, and the largest amount
    /// that fits is 2,147,483,647 cents.
    /// </summary>
    [JsonProperty("amount_in_cents")]
    public int AmountInCents { get; set; }

    [JsonProperty("currency")]
    public string Currency { get; set; }
}

public class ItemPayload
{
    [JsonProperty("name")]
    public string Name { get; set; }

    [JsonProperty("sku")]
    public string Sku { get; set; }

    [JsonProperty("quantity")]
    public int Quantity { get; set; }

    /// <summary>
    /// This is a PricePayload per item. How it relates to Quantity is decided by the code that
    /// fills it.
    /// </summary>
    [JsonProperty("price")]
    public PricePayload Price { get; set; }
}

public class DiscountPayload
{
    [JsonProperty("name")]
    public string Name { get; set; }

    [JsonProperty("amount")]
    public PricePayload Amount { get; set; }
}

public class CallbackPayload
{
    [JsonProperty("href")]
    public string Href { get; set; }
}

/// <summary>
/// The same shape serves both the billing and the shipping address of CustomerPayload.
/// </summary>
public class AddressPayload
{
    [JsonProperty("name")]
    public string Name { get; set; }

    [JsonProperty("street")]
    public string Street { get; set; }

    [JsonProperty("street2")]
    public string Street2 { get; set; }

    [JsonProperty("city")]
    public string City { get; set; }

    [JsonProperty("state")]
    public string State { get; set; }

    [JsonProperty("postal_code")]
    public string PostalCode { get; set; }

    [JsonProperty("country_code")]
    public string CountryCode { get; set; }

    [JsonProperty("phone_number")]
    public string PhoneNumber { get; set; }
}

public class CustomerPayload
{
    [JsonProperty("first_name")]
    public string FirstName { get; set; }

    [JsonProperty("last_name")]
    public string LastName { get; set; }

    [JsonProperty("email")]
    public string Email { get; set; }

    [JsonProperty("phone")]
    public string Phone { get; set; }

    [JsonProperty("billing_address")]
    public AddressPayload BillingAddress { get; set; }

    [JsonProperty("shipping_address")]
    public AddressPayload ShippingAddress { get; set; }
}

/// <summary>
/// Only "message" is mapped. By default Newtonsoft ignores any other field of an error body when
/// reading it.
/// </summary>
public class ErrorPayload
{
    [JsonProperty("message")]
    public string Message { get; set; }
}
