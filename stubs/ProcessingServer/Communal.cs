/*
 * The stand-in processing server's side of communal (utility) bills: the back office's bills by
 * service and personal account, and its answers to the kiosk's validations of them. The kiosk asks
 * through POST .../Payment/Validate (read by Payments.UseValidate); a request for a service that
 * has bills is answered here, any other goes on to Payments.cs:
 *   POST /stub/communal-bills      a bill, e.g. {"ServiceID":5,"Account":"1234567","Bill":{"CommunalUtilities":[...]}}
 *                                  (Bill: the communal_template JSON, utilities, counters, payer infos; and, for
 *                                  a bill the payer first picks a value for, SelectValuePage: the page's Header,
 *                                  Title, InputIcon and SelectValues [{"Value":...}])
 *   ValidateAccount                -> ValidateResult true with the variable communal_template (the bill of the
 *                                     account in Props acc_number); an account without a bill: false with the
 *                                     message, also as the variable validate_message. A bill with SelectValuePage
 *                                     answers first with the variable communal_select_value_page_template (that
 *                                     page) alone; the next validation takes the value chosen (Props
 *                                     communal_selected_value_data, {"Value":...}): one of the page's values goes
 *                                     on to the bill (communal_template when it has utilities), another is refused
 *   communal_properties_validation -> ValidateResult true when the account has a bill (the kiosk checks the
 *                                     chosen utilities before paying), otherwise false with a message
 */
using System.Collections.Concurrent;
using System.Text.Json.Nodes;

static class Communal
{
    private static readonly JsonNodeOptions CaseInsensitive = new() { PropertyNameCaseInsensitive = true };

    public static void Map(WebApplication app, ConcurrentQueue<(string Route, string Body)> received)
    {
        var bills = new ConcurrentDictionary<(int Service, string Account), JsonNode>();

        app.MapPost("/stub/communal-bills", async (HttpRequest request) =>
        {
            var bill = (await JsonNode.ParseAsync(request.Body, CaseInsensitive))!;
            bills[(bill["ServiceID"]!.GetValue<int>(), bill["Account"]!.GetValue<string>())] = bill["Bill"]!.DeepClone();
            return Results.Json(bill);
        });

        Payments.UseValidate(app, async (context, args, body) =>
        {
            int service = args["ServiceID"]?.GetValue<int>() ?? 0;
            if (!bills.Keys.Any(k => k.Service == service))
                return false;

            received.Enqueue(("Payment/Validate", body));
            string account = args["Props"]?["acc_number"]?.GetValue<string>();
            if (account is null || !bills.TryGetValue((service, account), out var bill))
            {
                // The kiosk shows a refusal's validate_message in its validation error box.
                const string message = "Особовий рахунок не знайдено";
                await context.Response.WriteAsJsonAsync(new { ValidateResult = false, ValidateMessage = message, Vars = new[] { new { Name = "validate_message", Value = message } } });
                return true;
            }

            // The account's bill goes to the kiosk with the account's validation; its later check of the
            // chosen utilities needs only the account. A bill with a select-value page asks for one of its
            // values first.
            bool accountValidation = args["RequestType"]?.GetValue<string>() == "ValidateAccount";
            string chosen = args["Props"]?["communal_selected_value_data"]?.GetValue<string>();
            if (accountValidation && bill["SelectValuePage"] is JsonNode page)
            {
                if (chosen is null)
                {
                    await context.Response.WriteAsJsonAsync(new { ValidateResult = true, Vars = new[] { new { Name = "communal_select_value_page_template", Value = page.ToJsonString() } } });
                    return true;
                }
                string value = JsonNode.Parse(chosen, CaseInsensitive)?["Value"]?.GetValue<string>();
                if (page["SelectValues"]?.AsArray().All(v => v?["Value"]?.GetValue<string>() != value) != false)
                {
                    const string unknown = "Значення не знайдено";
                    await context.Response.WriteAsJsonAsync(new { ValidateResult = false, ValidateMessage = unknown, Vars = new[] { new { Name = "validate_message", Value = unknown } } });
                    return true;
                }
            }
            var vars = accountValidation && bill["CommunalUtilities"] is not null
                ? new[] { new { Name = "communal_template", Value = bill.ToJsonString() } }
                : [];
            await context.Response.WriteAsJsonAsync(new { ValidateResult = true, Vars = vars });
            return true;
        });
    }
}
