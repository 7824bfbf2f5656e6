// Stand-ins for the outside servers the plugin calls, served by the example host:
// - the Sezzle gateway (API v2: authentication, session, order lookup, capture, refund, release)
//   with its hosted checkout page, in memory;
// - the licence server, which refuses every request with its reason.
using System.Collections.Concurrent;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace ExampleHost;

public class SezzleGatewayStandIn(IConfiguration configuration, TimeProvider clock)
{
    private class SezzleOrder
    {
        public string Uuid, ReferenceId, Intent, Currency, CompleteUrl, CancelUrl;
        public int Amount, Captured, Refunded, Released;
        public bool? Approved;
        public DateTime Expiration;
    }

    private readonly ConcurrentDictionary<string, SezzleOrder> _orders = new();

    /// <summary>A token names its expiry and is signed with the merchant's keys, so it holds across restarts.</summary>
    private string Sign(long expiresTicks) => Convert.ToHexString(SHA256.HashData(
        Encoding.UTF8.GetBytes($"{configuration["Sezzle:PublicKey"]}:{configuration["Sezzle:PrivateKey"]}:{expiresTicks}")));

    private static IResult Error(int status, string code, string message) =>
        Results.Json(new[] { new { code, location = "", message } }, statusCode: status);

    private bool Authorized(HttpRequest request) =>
        request.Headers.Authorization.ToString().Split(' ', '.') is ["Bearer", var ticks, var signature] &&
        long.TryParse(ticks, out var expires) && expires > DateTime.UtcNow.Ticks && signature == Sign(expires);

    private static PriceJson Price(int cents, string currency) => new(cents, currency);
    private record PriceJson(int amount_in_cents, string currency);

    public void Map(IEndpointRouteBuilder app)
    {
        var api = app.MapGroup("/sezzle/v2");

        api.MapPost("/authentication", (JsonObject body) =>
        {
            if ((string)body["public_key"] != configuration["Sezzle:PublicKey"] || (string)body["private_key"] != configuration["Sezzle:PrivateKey"])
                return Error(401, "unauthed", "Invalid public or private key");
            var expires = DateTime.UtcNow.AddHours(1);
            var token = $"{expires.Ticks}.{Sign(expires.Ticks)}";
            return Results.Json(new { token, expiration_date = expires.ToString("O"), merchant_uuid = configuration["Sezzle:MerchantId"] });
        });

        api.MapPost("/session", (HttpRequest request, JsonObject body) =>
        {
            if (!Authorized(request))
                return Error(401, "unauthed", "Invalid or expired token");
            var order = body["order"];
            var sezzleOrder = new SezzleOrder
            {
                Uuid = Guid.NewGuid().ToString(),
                ReferenceId = (string)order?["reference_id"],
                Intent = (string)order?["intent"],
                Amount = (int?)order?["order_amount"]?["amount_in_cents"] ?? 0,
                Currency = (string)order?["order_amount"]?["currency"],
                CompleteUrl = (string)body["complete_url"]?["href"],
                CancelUrl = (string)body["cancel_url"]?["href"]
            };
            if (sezzleOrder.Intent is not ("AUTH" or "CAPTURE") || sezzleOrder.Amount <= 0 || sezzleOrder.CompleteUrl == null)
                return Error(422, "invalid", "order intent, order_amount and complete_url are required");
            _orders[sezzleOrder.Uuid] = sezzleOrder;
            var checkoutUrl = $"{request.Scheme}://{request.Host}/sezzle/checkout/{sezzleOrder.Uuid}";
            return Results.Json(new { uuid = Guid.NewGuid().ToString(), order = new { uuid = sezzleOrder.Uuid, checkout_url = checkoutUrl } });
        });

        api.MapGet("/order/{uuid}", (HttpRequest request, string uuid) =>
        {
            if (!Authorized(request))
                return Error(401, "unauthed", "Invalid or expired token");
            if (!_orders.TryGetValue(uuid, out var o))
                return Error(404, "not_found", "Order not found");
            return Results.Json(new
            {
                uuid = o.Uuid, reference_id = o.ReferenceId, intent = o.Intent, order_amount = Price(o.Amount, o.Currency),
                authorization = o.Approved == null ? null : new
                {
                    approved = o.Approved.Value, expiration = o.Expiration.ToString("O"),
                    authorization_amount = Price(o.Approved.Value ? o.Amount : 0, o.Currency)
                }
            });
        });

        api.MapPost("/order/{uuid}/{operation:regex(^(capture|refund|release)$)}", (HttpRequest request, string uuid, string operation, JsonObject body) =>
        {
            if (!Authorized(request))
                return Error(401, "unauthed", "Invalid or expired token");
            if (!_orders.TryGetValue(uuid, out var o))
                return Error(404, "not_found", "Order not found");
            var amount = (int?)(operation == "capture" ? body["capture_amount"]?["amount_in_cents"] : body["amount_in_cents"]) ?? 0;
            lock (o)
            {
                if (amount <= 0)
                    return Error(422, "invalid_amount", "The amount must be positive");
                if (o.Approved != true)
                    return Error(409, "not_authorized", "The order has no approved authorization");
                switch (operation)
                {
                    case "capture" when o.Released > 0 || amount > o.Amount - o.Captured:
                        return Error(409, "capture_refused", "The amount exceeds what is authorized and not yet captured");
                    case "capture":
                        o.Captured += amount;
                        break;
                    case "refund" when amount > o.Captured - o.Refunded:
                        return Error(409, "refund_refused", "The amount exceeds what is captured and not yet refunded");
                    case "refund":
                        o.Refunded += amount;
                        break;
                    case "release" when o.Captured > 0 || amount > o.Amount - o.Released:
                        return Error(409, "release_refused", "Only an authorization not yet captured can be released");
                    case "release":
                        o.Released += amount;
                        break;
                }
            }
            return Results.Json(new { uuid = Guid.NewGuid().ToString() });
        });

        app.MapGet("/sezzle/checkout/{uuid}", (string uuid) =>
        {
            if (!_orders.TryGetValue(uuid, out var o))
                return Results.NotFound();
            var form = (string choice) => $"<form method=\"post\" action=\"/sezzle/checkout/{uuid}/{choice}\"><button id=\"{choice}\">{choice}</button></form>";
            return Results.Content($"<html><body><h1>Sezzle checkout (stand-in)</h1><p id=\"amount\">{o.Amount / 100m:0.00} {WebUtility.HtmlEncode(o.Currency)}</p>" +
                $"{form("approve")}{form("decline")}{form("cancel")}</body></html>", "text/html");
        });

        app.MapPost("/sezzle/checkout/{uuid}/{choice:regex(^(approve|decline|cancel)$)}", (string uuid, string choice) =>
        {
            if (!_orders.TryGetValue(uuid, out var o))
                return Results.NotFound();
            if (choice == "cancel")
                return Results.Redirect(o.CancelUrl);
            o.Approved = choice == "approve";
            o.Expiration = clock.GetUtcNow().UtcDateTime.AddDays(7);
            // Approval takes one button press here, with no shopper sign-in or credit decision as
            // on Sezzle's hosted checkout; with the CAPTURE intent the whole amount counts as
            // captured at once, so a later capture call is refused.
            if (o.Approved == true && o.Intent == "CAPTURE")
                o.Captured = o.Amount;
            return Results.Redirect(o.CompleteUrl);
        });
    }
}

public static class LicenceServerStandIn
{
    public static void Map(IEndpointRouteBuilder app) =>
        app.MapPost("/licence/{action}", (string action, JsonObject body) => Results.Json(new
        {
            accepted = false,
            reasons = new[]
            {
                action == "extend-trial"
                    ? $"The trial of {body["product"]} for {body["storeUrl"]} cannot be extended."
                    : $"The serial number '{body["serialNumber"]}' is not registered for {body["storeUrl"]}."
            }
        }, statusCode: 403));
}
