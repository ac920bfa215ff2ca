/*
 * The stand-in processing server's side of the client's confirmation by a push to the bank app of
 * the card the client paid with (the bank named by the variable use_push_client_identification):
 *   POST .../Payment/Validate of RequestType send_BANK_push, or, for monobank, telriren and
 *   vostokbank, POST .../ClientVerification/PhoneNumberVerification/Zip of requestType send_BANK_push
 *   (a JSON base64 string of a zip whose first entry is the DataContract XML of the InValidateArgs)
 *       -> a push "sent" to that bank's app for the payment's PayId (a new one replaces the last of
 *          that payment), ValidateResult true; other request types go on to the next routes
 *   POST .../Messages/MessagePoll/Check{Bank,Mono,TelriRen,BankVostok}PushResponse {PayId, PayIds}
 *       -> the answer to the push of PayId (or of one of PayIds): none yet, ClientConfirmed false;
 *          confirmed, ClientConfirmed true with a new ClientCnsId; rejected, or no push sent,
 *          NeedSelectOtherMethod true (the kiosk's popup to pick another method); an answer ends the poll
 *   GET  /stub/pushes                   the pushes sent, as [{PayId, Bank, Answer}], oldest first
 *   POST /stub/pushes/confirm?payId=N   the client confirms the push of payment N in the app
 *   POST /stub/pushes/reject?payId=N    the client rejects it (NotFound when none was sent)
 */
using System.Collections.Concurrent;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

static class Push
{
    private const string Poll = "/api/{apiVersion}/Kiosk/Messages/MessagePoll/Check{bank}PushResponse";
    private static readonly JsonNodeOptions CaseInsensitive = new() { PropertyNameCaseInsensitive = true };

    private sealed record Sent(long PayId, string Bank)
    {
        public string Answer { get; set; }
    }

    public static void Map(WebApplication app)
    {
        var pushes = new ConcurrentDictionary<long, Sent>();
        int clients = 0;

        async Task<bool> SendAsync(HttpContext context, string requestType, long payId)
        {
            var type = Regex.Match(requestType ?? "", "^send_(.+)_push$");
            if (!type.Success)
                return false;
            pushes[payId] = new Sent(payId, type.Groups[1].Value);
            await context.Response.WriteAsJsonAsync(new { ValidateResult = true, Vars = Array.Empty<object>() });
            return true;
        }

        Payments.UseValidate(app, (context, args, body) =>
            SendAsync(context, args["RequestType"]?.GetValue<string>(), args["PayId"]?.GetValue<long>() ?? 0));

        Payments.UseZip(app, "/ClientVerification/PhoneNumberVerification/Zip", (context, args) =>
            SendAsync(context, Payments.Member(args, "requestType"), long.Parse(Payments.Member(args, "payId")!)));

        app.MapPost(Poll, async (HttpRequest request) =>
        {
            var args = (await JsonNode.ParseAsync(request.Body, CaseInsensitive))!;
            var payIds = new[] { args["PayId"]!.GetValue<long>() }
                .Concat(args["PayIds"]?.AsArray().Select(id => id!.GetValue<long>()) ?? []);
            var push = payIds.Select(id => pushes.GetValueOrDefault(id)).FirstOrDefault(p => p != null);
            return push?.Answer switch
            {
                null when push != null => Results.Json(new { NeedEndPoll = false, ClientConfirmed = false }),
                "confirmed" => Results.Json(new { NeedEndPoll = true, ClientConfirmed = true, ClientCnsId = Interlocked.Increment(ref clients) }),
                _ => Results.Json(new { NeedEndPoll = true, NeedSelectOtherMethod = true }),
            };
        });

        app.MapGet("/stub/pushes", () => Results.Json(pushes.Values.OrderBy(p => p.PayId)));
        app.MapPost("/stub/pushes/{answer:regex(^(confirm|reject)$)}", (string answer, long payId) =>
        {
            if (!pushes.TryGetValue(payId, out var push))
                return Results.NotFound();
            push.Answer = answer + "ed";
            return Results.Json(push);
        });
    }
}
