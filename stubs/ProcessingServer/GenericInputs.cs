/*
 * The stand-in processing server's side of the kiosk's generic payment-details page (a service whose
 * entry page is Generic/GenericPage): the page's fields and the values a live field searches, from
 * the data a run posts:
 *   POST /stub/generic-inputs   a service's fields (each names its kind by its class, e.g.
 *                               SelectProperty or ListProperty) and the values of each live field, e.g.
 *                               {"ServiceID":28,"Properties":[{"Type":"ListProperty","Key":"street"}],
 *                                "LiveValues":{"street":[{"Key":"7","Val":"вул. Шевченка"}]}}
 *   POST .../Payment/Validate of RequestType
 *     generic_retrieve_properties  -> ValidateResult true with generic_properties_list: the fields as JSON
 *     generic_retrieve_live_values -> ValidateResult true with generic_live_values: {"OwnerKey": Props
 *                                     generic_list_key, "Values": its values whose Val holds Props
 *                                     generic_list_filter, whatever the case}
 *   any other request type goes on to the account's check (Payments.cs).
 */
using System.Collections.Concurrent;
using System.Text.Json.Nodes;

static class GenericInputs
{
    private static readonly JsonNodeOptions CaseInsensitive = new() { PropertyNameCaseInsensitive = true };

    public static void Map(WebApplication app)
    {
        var services = new ConcurrentDictionary<int, JsonObject>();

        app.MapPost("/stub/generic-inputs", async (HttpRequest request) =>
        {
            var service = (await JsonNode.ParseAsync(request.Body, CaseInsensitive))!.AsObject();
            services[service["ServiceID"]!.GetValue<int>()] = service;
            return Results.Json(service);
        });

        Payments.UseValidate(app, async (context, args, body) =>
        {
            string type = args["RequestType"]?.GetValue<string>();
            if (type is not ("generic_retrieve_properties" or "generic_retrieve_live_values")
                || !services.TryGetValue(args["ServiceID"]!.GetValue<int>(), out var service))
                return false;

            var props = args["Props"]?.AsObject();
            string Prop(string name) => props?[name]?.GetValue<string>();
            (string Name, JsonNode Value) variable = type == "generic_retrieve_properties"
                ? ("generic_properties_list", service["Properties"])
                : ("generic_live_values", new JsonObject
                {
                    ["OwnerKey"] = Prop("generic_list_key"),
                    ["Values"] = new JsonArray(service["LiveValues"]?[Prop("generic_list_key")]?.AsArray()
                        .Where(v => v!["Val"]!.GetValue<string>().Contains(Prop("generic_list_filter") ?? "", StringComparison.OrdinalIgnoreCase))
                        .Select(v => v!.DeepClone()).ToArray() ?? [])
                });
            await context.Response.WriteAsJsonAsync(new
            {
                ValidateResult = true,
                Vars = new[] { new { Name = variable.Name, Value = variable.Value?.ToJsonString() } }
            });
            return true;
        });
    }
}
