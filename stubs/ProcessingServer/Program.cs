/*
 * Stand-in for the kiosk's processing server, which is not part of this repository. A small
 * ASP.NET Core program on 127.0.0.1 that answers the routes the kiosk's API clients (part 024)
 * call, under the base address http://127.0.0.1:5080/api/ (the kiosk's ApiOptions:Host). It keeps
 * every body the kiosk sends (payments, notifications, cassettes, events, logs, devices,
 * certificates, command statuses), by route, and answers from what it keeps:
 *   POST token                          -> {"token": a new guid, ".expires": in one hour}
 *   GET  .../Update/Ping                -> -1;  GET .../Update/SynchronizeTime -> the server's time
 *   GET  .../Update/CommandsCount       -> how many remote commands wait in the queue
 *   POST v2.0/Kiosk/Update/DoPlannedConnect -> payments allowed, with the count of queued commands
 *   GET  .../Update/Command             -> the next queued command (null when none)
 *   GET  .../Payment/Info?payId=N       -> the last delivered payment whose Id is N
 *   GET  v2.0/Kiosk/Payment/Info/GetAllZip?transactionId=N -> the delivered payment N, then those whose
 *                                        parent it is, with the receipt below, as a zipped DataContract
 *                                        PaymentsResponse (JSON base64); none: NotFound with no payments
 *   POST v1.1/kiosk/client/payment/status -> {"ResponseCode":100,"Payment": that payment}, or NotFound
 *   POST v2.0/Kiosk/Payment/Receipt     -> a check template with the sums of each delivered payment asked for
 *   GET/POST .../Messages/MessagePoll/... -> the client confirmed, poll ended: like a sign-in
 *                                        service, it confirms every client
 *   GET  .../Payment/EncashmentCheck    -> the text of the last cassette closed
 *   GET  .../PaymentMethods/Types?posSerial=S -> the payment methods the back office set for S, or
 *                                        NotFound when it set none for that serial
 *   Verification and other replies with a ResponseCode -> {"ResponseCode":100} (ApiStatusCode.Ok)
 *   Validate, phone and full-name confirmation, encrypted bodies: Payments.cs; IBAN transfers: Iban.cs
 *   the client's confirmation by a push to the bank app: Push.cs; verification by Diia sharing: Diia.cs
 *   the confirmation of a recipient's full name: Recipients.cs; a delivered payment held: HeldPayments.cs
 *   the back office's catalogue, kiosk properties, languages and other update data: BackOffice.cs
 *   any other GET -> [] for a list route, {} otherwise;  any other POST -> {"ResponseCode":100}
 * Its own routes, for a run or a test:
 *   POST /stub/commands        queue a remote command (a KioskCommand as JSON under its data member
 *                              names; kioskCommandId given if absent)
 *   GET  /stub/commands/status the statuses the kiosk sent back (Update/CommandStatus)
 *   GET  /stub/received?route=Payment/Delivery  the bodies kept for routes ending with that text
 *   POST /stub/payment-methods?posSerial=S  the back office's payment methods for a POS serial
 *                              ({"PosPayMethodId":7,"PaymentMethodTypes":[{"PayMethodId":..,
 *                              "PayMethodTypeId":..,"IsPaymentMethodVerified":..}]})
 * Files of the kiosk's downloaders (updates, content) are served from the folder --files (default
 * $TMPDIR/kiosk-server-files) under /files/, e.g. /files/updates/kiosk/StableVersion.txt.
 * Start: dotnet run --project stubs/ProcessingServer [-- --urls http://127.0.0.1:5080]
 */
using System.Collections.Concurrent;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Xml.Linq;
using Garvifen.BusinessObjects.KioskApi;

var builder = WebApplication.CreateBuilder(args);
builder.WebHost.UseUrls(builder.Configuration["urls"] ?? "http://127.0.0.1:5080");
var app = builder.Build();
string files = Directory.CreateDirectory(builder.Configuration["files"] ?? Path.Combine(Path.GetTempPath(), "kiosk-server-files")).FullName;
app.UseFileServer(new FileServerOptions
{
    RequestPath = "/files",
    FileProvider = new Microsoft.Extensions.FileProviders.PhysicalFileProvider(files),
    StaticFileOptions = { ServeUnknownFileTypes = true }
});

var received = new ConcurrentQueue<(string Route, string Body)>();
var commands = new ConcurrentQueue<JsonObject>();
var statuses = new ConcurrentQueue<JsonNode>();
var paymentMethods = new ConcurrentDictionary<string, JsonNode>();
int nextCommandId = 0;
JsonObject Ok() => new() { ["ResponseCode"] = (int)ApiStatusCode.Ok };
Payments.Map(app, received);
Iban.Map(app, received);
GenericInputs.Map(app);
Communal.Map(app, received);
Push.Map(app);
Diia.Map(app);
Recipients.Map(app, received);
HeldPayments.Map(app, received);
BackOffice.Map(app, files);

app.MapPost("/stub/commands", async (HttpRequest request) =>
{
    var command = (await JsonNode.ParseAsync(request.Body))?.AsObject() ?? new JsonObject();
    command["kioskCommandId"] ??= Interlocked.Increment(ref nextCommandId);
    commands.Enqueue(command);
    return Results.Json(command);
});
app.MapPost("/stub/payment-methods", async (string posSerial, HttpRequest request) =>
    Results.Json(paymentMethods[posSerial] = await JsonNode.ParseAsync(request.Body)));
app.MapGet("/stub/commands/status", () => Results.Json(statuses.ToArray()));
app.MapGet("/stub/received", (string route) => Results.Json(received
    .Where(r => r.Route.EndsWith(route, StringComparison.OrdinalIgnoreCase))
    .Select(r => r.Body).ToArray()));

KioskServices.Map(app);
PhoneVerification.Map(app, id => Delivered(id) != null);

app.Map("/api/{**route}", async (HttpContext context, string route) =>
{
    var request = context.Request;
    route = route.Trim('/');
    string body = null;
    if (!HttpMethods.IsGet(request.Method))
    {
        using var reader = new StreamReader(request.Body);
        body = await reader.ReadToEndAsync();
        received.Enqueue((route, body));
        app.Logger.LogInformation("{Method} {Route}: {Length} bytes kept", request.Method, route, body.Length);
    }

    bool Is(string tail) => route.EndsWith(tail, StringComparison.OrdinalIgnoreCase);

    if (Is("token"))
        return Results.Json(new JsonObject { ["token"] = Guid.NewGuid().ToString(), [".expires"] = DateTime.Now.AddHours(1) });
    if (Is("Update/CommandStatus"))
    {
        statuses.Enqueue(JsonNode.Parse(string.IsNullOrEmpty(body) ? "null" : body));
        return Results.Json(Ok());
    }
    if (route.Contains("Messages/MessagePoll/", StringComparison.OrdinalIgnoreCase))
        return Results.Json(new JsonObject { ["ClientConfirmed"] = true, ["NeedEndPoll"] = true, ["Variables"] = new JsonArray() });
    if (Is("client/payment/status"))
    {
        var payment = Delivered(TryParse(body)?["PaymentId"]?.GetValue<long>() ?? 0);
        return Results.Json(payment is null
            ? new JsonObject { ["ResponseCode"] = (int)ApiStatusCode.NotFound, ["Message"] = "Платіж не знайдено" }
            : new JsonObject { ["ResponseCode"] = (int)ApiStatusCode.Ok, ["Payment"] = payment.DeepClone() });
    }
    // The reply's members under their data contract names, as the kiosk reads them.
    if (Is("Update/DoPlannedConnect"))
        return Results.Json(new JsonObject { ["ResponseCode"] = (int)ApiStatusCode.Ok, ["allowReceivePayments"] = true, ["commandsCount"] = commands.Count });
    if (Is("Payment/Receipt"))
    {
        // The receipts of delivered payments, as check templates the kiosk's printer prints.
        var receipts = (TryParse(body) as JsonArray ?? []).Select(n => Delivered(n!.GetValue<long>())).Where(p => p != null)
            .Select(p => (JsonNode)new JsonObject { ["PayId"] = p["Id"]!.DeepClone(), ["Receipt"] = Receipt(p) });
        return Results.Json(new JsonObject { ["ResponseCode"] = (int)ApiStatusCode.Ok, ["PaymentReceipts"] = new JsonArray(receipts.ToArray()) });
    }
    if (BackOffice.Answer(route, request.Query, body) is { } held)
        return held;
    if (body != null)
        return Results.Json(Ok());

    if (Is("Update/Ping")) return Results.Json(-1);
    if (Is("Update/SynchronizeTime")) return Results.Json(DateTime.Now);
    if (Is("Update/CommandsCount")) return Results.Json(commands.Count);
    if (Is("Update/Command")) return commands.TryDequeue(out var command) ? Results.Json(command) : Results.Json<object>(null);
    if (Is("Payment/Info/GetAllZip"))
    {
        string transactionId = request.Query["transactionId"];
        var payments = DeliveredPayments().Where(p => Text(p["Id"]) == transactionId)
            .Concat(DeliveredPayments().Where(p => Text(p["ParentPayID"]) == transactionId && Text(p["Id"]) != transactionId)).ToList();
        XNamespace contracts = "http://schemas.datacontract.org/2004/07/Garvifen.BusinessObjects.KioskApi.Contracts.Responses";
        XNamespace ns = contracts.NamespaceName + ".ClienveldeNix";
        return Results.Json(KioskServices.Zip(new XElement(ns + "PaymentsResponse",
            new XElement(contracts + "ResponseCode", (int)(payments.Count > 0 ? ApiStatusCode.Ok : ApiStatusCode.NotFound)),
            new XElement(ns + "Payments", payments.Select(p => new XElement("Payment",
                // The members the kiosk reads back, under their data member names, in the order
                // DataContractSerializer expects them (ordinal).
                new (string Name, string Value)[]
                    {
                        ("AllowRefund", PhoneVerification.Refunded(long.Parse(Text(p["Id"])!)) ? "false" : "true"), ("Receipt", Receipt(p)), ("ReceiptPrintingAllowed", Text(p["ReceiptPrintingAllowed"])),
                        ("cashAmount", Text(p["CashAmount"])), ("commAmount", Text(p["CommAmount"])), ("payAmount", Text(p["PayAmount"])),
                        ("payId", Text(p["Id"])), ("properties", Text(p["Properties"])), ("serviceId", Text(p["ServiceID"])),
                        ("statusCodeId", Text(p["StatusCodeId"]))
                    }
                    .Where(m => m.Value != null).OrderBy(m => m.Name, StringComparer.Ordinal).Select(m => new XElement(m.Name, m.Value))))))));
    }
    if (Is("Payment/Info") && long.TryParse(request.Query["payId"], out var payId))
        return Results.Json(Delivered(payId));
    if (Is("Payment/EncashmentCheck"))
        return Results.Json(received.Reverse().FirstOrDefault(r => r.Route.Contains("Cassette/Close", StringComparison.OrdinalIgnoreCase)).Body ?? string.Empty);
    if (Is("PaymentMethods/Types"))
    {
        if (!paymentMethods.TryGetValue(request.Query["posSerial"].ToString(), out var methods))
            return Results.Json(new JsonObject { ["ResponseCode"] = (int)ApiStatusCode.NotFound, ["Message"] = $"POS {request.Query["posSerial"]} не знайдено" });
        var reply = Ok();
        reply["PosPayMethodId"] = methods["PosPayMethodId"]?.DeepClone();
        reply["PaymentMethodTypes"] = methods["PaymentMethodTypes"]?.DeepClone();
        return Results.Json(reply);
    }
    if (route.Contains("Verification/", StringComparison.OrdinalIgnoreCase))
        return Results.Json(Ok());
    return Results.Json(IsList(route) ? new JsonArray() : new JsonObject());
});

app.Run();

// The last payment delivered (Payment/Delivery) whose Id is id.
JsonNode Delivered(long id) => DeliveredPayments().FirstOrDefault(n => Text(n["Id"]) == id.ToString());

// The payments delivered (Payment/Delivery), each as last delivered, the latest first.
IEnumerable<JsonObject> DeliveredPayments() => received.Reverse()
    .Where(r => r.Route.Contains("Payment/Delivery", StringComparison.OrdinalIgnoreCase))
    .Select(r => TryParse(r.Body))
    .SelectMany(n => n is JsonArray a ? a.AsEnumerable() : new[] { n })
    .OfType<JsonObject>().DistinctBy(n => Text(n["Id"]));

// A value as the kiosk wrote it (null when absent).
static string Text(JsonNode value) => value?.GetValueKind() == JsonValueKind.String ? value.GetValue<string>() : value?.ToJsonString();

// The server's receipt of a delivered payment: a check template the kiosk's printer prints.
static string Receipt(JsonNode p) =>
    $"<check>Payment {p["Id"]}\nService {p["ServiceID"]}\nCash: {p["CashAmount"]}\nPaid: {p["PayAmount"]}\nCommission: {p["CommAmount"]}\n</check>";

// Names are matched as an ASP.NET Core server matches them, whatever their case (the kiosk's
// System.Text.Json bodies come in camelCase).
static JsonNode TryParse(string body)
{
    try { return JsonNode.Parse(body, new JsonNodeOptions { PropertyNameCaseInsensitive = true }); }
    catch (JsonException) { return null; }
}

// GET routes whose reply is a collection (the clients read IEnumerable<...> from them).
static bool IsList(string route) => new[]
{
    "ServicesInfo", "ButtonsInfo", "ButtonsType", "StatisticsTypes", "Setting/User", "PlayList", "GetCurrencyRates",
    "News", "Weather", "AddressTable", "Languages", "BillAcceptInfos", "KioskListForSite", "SurveyQuestions",
    "SurveyProfileQuestions", "GetKioskToDoItems", "Payment/ServiceParameters", "PaymentDetailsDictionary", "Blacklist"
}.Any(t => route.EndsWith(t, StringComparison.OrdinalIgnoreCase));
