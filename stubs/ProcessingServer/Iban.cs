/*
 * The stand-in processing server's side of IBAN transfers: the recipients the back office knows
 * for a transfer service, and the validation of a transfer's details for such a service (taken
 * before the accounts of Payments.cs, on the decrypted body):
 *   POST /stub/iban-recipients  a recipient, e.g. {"ServiceID":3,"Iban":"UA74...","TaxNumber":"3111111116"}
 *   POST .../Payment/Validate of a service with recipients, by its Props:
 *       iban of no recipient       -> ValidateResult false, with validate_message
 *       no recipient_inn           -> ValidateResult true with need_show_tax_num_enter_page=1 (the
 *                                     kiosk asks the customer for the recipient's tax number)
 *       recipient_inn (the bank transfer form's dest_okpo) not the one of that IBAN's recipient
 *                                  -> ValidateResult false, with validate_message
 *       otherwise                  -> ValidateResult true
 *   GET .../Payment/Bank/GeveldeNixTemplate?data=D  the templates of earlier transfers: the details of
 *                                  each transfer validated to the IBAN or tax number D; none: no content
 */
using System.Collections.Concurrent;
using System.Text.Json.Nodes;

static class Iban
{
    private static readonly JsonNodeOptions CaseInsensitive = new() { PropertyNameCaseInsensitive = true };

    public static void Map(WebApplication app, ConcurrentQueue<(string Route, string Body)> received)
    {
        var recipients = new ConcurrentBag<JsonObject>();
        var transfers = new ConcurrentQueue<JsonObject>();

        app.MapPost("/stub/iban-recipients", async (HttpRequest request) =>
        {
            var recipient = (await JsonNode.ParseAsync(request.Body, CaseInsensitive))!.AsObject();
            recipients.Add(recipient);
            return Results.Json(recipient);
        });
        app.MapGet("/api/{apiVersion}/Kiosk/Payment/Bank/GeveldeNixTemplate", (string data) =>
        {
            var templates = transfers.Where(t => t["iban"]?.GetValue<string>() == data || t["dest_okpo"]?.GetValue<string>() == data)
                .Select(t => t.ToDictionary(p => p.Key, p => p.Value?.ToString())).ToArray();
            return templates.Length == 0 ? Results.NoContent() : Results.Json(new { Rows = templates.Length, PaymentTemplatesInfo = templates });
        });

        Payments.UseValidate(app, async (context, args, body) =>
        {
            int serviceId = args["ServiceID"]!.GetValue<int>();
            if (!recipients.Any(r => r["ServiceID"]!.GetValue<int>() == serviceId))
                return false;

            received.Enqueue(("Payment/Validate", body));
            string Prop(string name) => args["Props"]?[name]?.GetValue<string>();
            var recipient = recipients.FirstOrDefault(r => r["ServiceID"]!.GetValue<int>() == serviceId && r["Iban"]!.GetValue<string>() == Prop("iban"));
            object Var(string name, string value) => new { Name = name, Value = value };
            string taxNumber = Prop("recipient_inn") ?? Prop("dest_okpo");
            bool valid = recipient is not null && taxNumber == recipient["TaxNumber"]!.GetValue<string>();
            if (valid)
                transfers.Enqueue(args["Props"]!.AsObject());
            await context.Response.WriteAsJsonAsync(recipient is null
                ? new { ValidateResult = false, Vars = new[] { Var("validate_message", "Рахунок отримувача не знайдено") } }
                : taxNumber is null
                    ? new { ValidateResult = true, Vars = new[] { Var("need_show_tax_num_enter_page", "1") } }
                    : !valid
                        ? new { ValidateResult = false, Vars = new[] { Var("validate_message", "ІПН не відповідає рахунку отримувача") } }
                        : new { ValidateResult = true, Vars = Array.Empty<object>() });
            return true;
        });
    }
}
