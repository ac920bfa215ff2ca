/*
 * The stand-in processing server's hold of a delivered payment over the limit without identification:
 *   POST /stub/held-payments?payId=N   the last delivery of payment N kept again with status 27 (held,
 *                                      waiting for a higher limit), so Payment/Info/GetAllZip answers it
 *                                      held; NotFound when N was not delivered
 */
using System.Collections.Concurrent;
using System.Text.Json.Nodes;

static class HeldPayments
{
    private static readonly JsonNodeOptions CaseInsensitive = new() { PropertyNameCaseInsensitive = true };

    public static void Map(WebApplication app, ConcurrentQueue<(string Route, string Body)> received)
    {
        app.MapPost("/stub/held-payments", (long payId) =>
        {
            var payment = received.Reverse().Where(r => r.Route.Contains("Payment/Delivery", StringComparison.OrdinalIgnoreCase))
                .SelectMany(r => JsonNode.Parse(r.Body, CaseInsensitive) is JsonArray all ? all.AsEnumerable() : [JsonNode.Parse(r.Body, CaseInsensitive)])
                .OfType<JsonObject>().FirstOrDefault(p => p["Id"]?.ToJsonString().Trim('"') == payId.ToString());
            if (payment is null)
                return Results.NotFound();
            var held = payment.DeepClone().AsObject();
            held["StatusCodeId"] = 27;
            received.Enqueue(("Payment/Delivery", held.ToJsonString()));
            return Results.Json(held);
        });
    }
}
