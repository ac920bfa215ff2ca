/*
 * The stand-in processing server's side of the confirmation of a recipient's full name (the kiosk's
 * request type validate_recipient_full_name, sent zipped to .../ClientFullName/ConfirmClientFullName/Zip):
 * the back office knows the holder of each account a run posts:
 *   POST /stub/recipients   {"ServiceID":1,"Account":"4111111111111111","FullName":"Шевченко Тарас"}
 *   Props recipient_fio the holder's name of the service's account Props acc_number, whatever the case
 *                           -> ValidateResult true with recipient_full_name_comfirmed=1
 *   another name            -> ValidateResult false with validate_message
 * Any other request goes on to the client's confirmation (Payments.cs).
 */
using System.Collections.Concurrent;
using System.Text.Json.Nodes;
using System.Xml.Linq;

static class Recipients
{
    private static readonly JsonNodeOptions CaseInsensitive = new() { PropertyNameCaseInsensitive = true };

    public static void Map(WebApplication app, ConcurrentQueue<(string Route, string Body)> received)
    {
        var recipients = new ConcurrentBag<JsonObject>();

        app.MapPost("/stub/recipients", async (HttpRequest request) =>
        {
            var recipient = (await JsonNode.ParseAsync(request.Body, CaseInsensitive))!.AsObject();
            recipients.Add(recipient);
            return Results.Json(recipient);
        });

        Payments.UseZip(app, "/ClientFullName/ConfirmClientFullName/Zip", async (context, args) =>
        {
            if (Payments.Member(args, "requestType") != "validate_recipient_full_name")
                return false;

            received.Enqueue(("ClientFullName/ConfirmClientFullName/Zip", args.ToString()));
            var props = args.Elements().FirstOrDefault(e => e.Name.LocalName == "properties")?.Elements().ToDictionary(p => Payments.Member(p, "Key"), p => Payments.Member(p, "Value")) ?? [];
            bool known = recipients.Any(r => r["ServiceID"]!.GetValue<int>().ToString() == Payments.Member(args, "serviceId")
                && r["Account"]!.GetValue<string>() == props.GetValueOrDefault("acc_number")
                && string.Equals(r["FullName"]!.GetValue<string>(), props.GetValueOrDefault("recipient_fio")?.Trim(), StringComparison.OrdinalIgnoreCase));
            object Var(string name, string value) => new { Name = name, Value = value };
            await context.Response.WriteAsJsonAsync(known
                ? new { ValidateResult = true, Vars = new[] { Var("recipient_full_name_comfirmed", "1") } }
                : new { ValidateResult = false, Vars = new[] { Var("validate_message", "ПІБ отримувача не відповідає рахунку") } });
            return true;
        });
    }
}
