/*
 * The stand-in processing server's side of the client's verification by sharing documents from the
 * Diia app (the verification method DiiaQr): a payment of a service that needs it is refused until
 * the client has shared them through the QR code the kiosk shows.
 *   POST /stub/verification-required?serviceId=N  payments of service N need the client verified
 *   POST .../Payment/Validate of such a payment not verified yet
 *       -> ValidateResult false with verification_required=1 and allowverification=1
 *   POST .../Payment/Verification/Services {UserServiceVerifications:[{PayId,..}]}
 *       -> a verification of those payments (the one already made for them, if any): VerificationAllowed
 *          with the one method DiiaQr, and TotalPayMax 50000
 *   POST .../Payment/Verification/FieldsToFill {VerificationId}
 *       -> a new sharing request of that verification, as a QrProperty whose Value is its deep link
 *   POST .../Payment/Verification/ValidateFields {VerificationId}
 *       -> shared: no properties, with the ClientFullName shared; not yet: the QrProperty again (the
 *          kiosk polls on); an unknown verification: ResponseCode NotFound
 *   GET  /stub/diia                          the sharing requests, as [{RequestId, VerificationId, Link, ClientFullName}]
 *   POST /stub/diia/share?requestId=R&clientFullName=F  the client shares the documents of request R
 *                                            in the app; its payments are verified (NotFound for another R)
 */
using System.Collections.Concurrent;
using System.Text.Json.Nodes;
using Garvifen.BusinessObjects.KioskApi;

static class Diia
{
    private const string Api = "/api/{apiVersion}/Kiosk/Payment/Verification/";
    private static readonly JsonNodeOptions CaseInsensitive = new() { PropertyNameCaseInsensitive = true };

    private sealed record Verification(long VerificationId, long[] PayIds);

    private sealed record Request(Guid RequestId, long VerificationId, string Link)
    {
        public string ClientFullName { get; set; }
    }

    public static void Map(WebApplication app)
    {
        var services = new ConcurrentDictionary<int, bool>();
        var verifications = new ConcurrentDictionary<long, Verification>();
        var requests = new ConcurrentDictionary<Guid, Request>();
        long nextId = 0;
        bool Verified(long payId) => requests.Values.Any(r => r.ClientFullName != null && verifications[r.VerificationId].PayIds.Contains(payId));
        async Task<JsonNode> Body(HttpRequest request) => (await JsonNode.ParseAsync(request.Body, CaseInsensitive))!;
        // The replies are read with Newtonsoft.Json, whose ResponseCode check is case-sensitive.
        IResult Reply(ApiStatusCode code, JsonObject members)
        {
            members["ResponseCode"] = (int)code;
            return Results.Text(members.ToJsonString(), "application/json");
        }

        app.MapPost("/stub/verification-required", (int serviceId) => Results.Json(services[serviceId] = true));

        Payments.UseValidate(app, async (context, args, body) =>
        {
            if (!services.ContainsKey(args["ServiceID"]!.GetValue<int>()) || Verified(args["PayID"]!.GetValue<long>()))
                return false;
            await context.Response.WriteAsJsonAsync(new
            {
                ValidateResult = false,
                Vars = new[] { new { Name = "verification_required", Value = "1" }, new { Name = "allowverification", Value = "1" } }
            });
            return true;
        });

        app.MapPost(Api + "Services", async (HttpRequest request) =>
        {
            var payIds = (await Body(request))["UserServiceVerifications"]!.AsArray().Select(s => s!["PayId"]!.GetValue<long>()).ToArray();
            var verification = verifications.Values.FirstOrDefault(v => v.PayIds.SequenceEqual(payIds))
                ?? verifications.GetOrAdd(Interlocked.Increment(ref nextId), id => new Verification(id, payIds));
            return Reply(ApiStatusCode.Ok, new JsonObject
            {
                ["VerificationId"] = verification.VerificationId, ["VerificationAllowed"] = true, ["TotalPayMax"] = 50000,
                ["VerificationMethods"] = new JsonArray(new JsonObject { ["VerificationTypeId"] = 1, ["VerificationMethodName"] = "DiiaQr" }),
                ["VerifiedServices"] = new JsonArray(), ["CategoriesLimits"] = new JsonArray(),
            });
        });

        JsonObject Qr(Request request) => new() { ["Type"] = "QrProperty", ["Key"] = "diia_qr", ["Value"] = request.Link, ["QrValidityPeriod"] = 180 };

        app.MapPost(Api + "FieldsToFill", async (HttpRequest request) =>
        {
            long verificationId = (await Body(request))["VerificationId"]!.GetValue<long>();
            if (!verifications.ContainsKey(verificationId))
                return Reply(ApiStatusCode.NotFound, new JsonObject { ["Message"] = "Верифікацію не знайдено" });
            var id = Guid.NewGuid();
            var sharing = requests[id] = new Request(id, verificationId, $"https://diia.app/acquirers/document-sharing?requestId={id:N}");
            return Reply(ApiStatusCode.Ok, new JsonObject { ["Properties"] = new JsonArray(Qr(sharing)) });
        });

        app.MapPost(Api + "ValidateFields", async (HttpRequest request) =>
        {
            long verificationId = (await Body(request))["VerificationId"]?.GetValue<long>() ?? 0;
            var sharing = requests.Values.Where(r => r.VerificationId == verificationId).OrderBy(r => r.ClientFullName == null).FirstOrDefault();
            if (sharing is null)
                return Reply(ApiStatusCode.NotFound, new JsonObject { ["Message"] = "Верифікацію не знайдено" });
            return Reply(ApiStatusCode.Ok, sharing.ClientFullName is null
                ? new JsonObject { ["Properties"] = new JsonArray(Qr(sharing)) }
                : new JsonObject { ["Properties"] = new JsonArray(), ["ClientFullName"] = sharing.ClientFullName });
        });

        app.MapGet("/stub/diia", () => Results.Json(requests.Values));
        app.MapPost("/stub/diia/share", (Guid requestId, string clientFullName) =>
        {
            if (!requests.TryGetValue(requestId, out var sharing))
                return Results.NotFound();
            sharing.ClientFullName = clientFullName;
            return Results.Json(sharing);
        });
    }
}
