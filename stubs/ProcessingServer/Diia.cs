/*
 * The stand-in processing server's side of the client's verification through the Diia app: a payment
 * of a service that needs it is refused until the client has shared documents (and, where the
 * service asks, signed them) through the QR codes the kiosk shows.
 *   POST /stub/verification-required?serviceId=N[&methods=M1,M2..][&documentTypes=T1,T2..]
 *       payments of service N need the client verified through the pages M1, M2.. in turn (DiiaQr
 *       when not given; DiiaQrSign, DiiaQrInTwoStep): the first is the method offered, each later
 *       one the next page of a new verification. The first page shares documents (a lone DiiaQrSign
 *       signs), every later page signs them. With documentTypes the method offers those documents
 *       (ids 1, 2.. in that order) and the client shares the one the kiosk names.
 *   POST .../Payment/Validate of such a payment not verified yet
 *       -> ValidateResult false with verification_required=1 and allowverification=1
 *   POST .../Payment/Verification/Services {UserServiceVerifications:[{PayId,ServiceId,..}]}
 *       -> a verification of those payments (the one already made for them, if any): VerificationAllowed
 *          with the first page of the service as its one method, and TotalPayMax 50000
 *   POST .../Payment/Verification/FieldsToFill {VerificationId,Fields:{SelectedVerificationDocTypeId}}
 *       -> a new request of that verification (sharing or signing), as a QrProperty whose Value is its
 *          deep link; a document type the method does not offer (or none where it offers some):
 *          ResponseCode ValidationFailed
 *   POST .../Payment/Verification/ValidateFields {VerificationId}
 *       -> done: no properties, with the ClientFullName shared and, where a page follows, that page as
 *          LoadNextVerificationPage with the NewVerificationId of its verification; not yet: the
 *          QrProperty again (the kiosk polls on); an unknown verification: ResponseCode NotFound
 *   GET  /stub/diia                          the requests, as [{RequestId, VerificationId, Kind, DocumentTypeId, Link, ClientFullName}]
 *   POST /stub/diia/share?requestId=R&clientFullName=F  the client does in the app what request R asks
 *                                            (NotFound for another R)
 */
using System.Collections.Concurrent;
using System.Text.Json.Nodes;
using Garvifen.BusinessObjects.KioskApi;

static class Diia
{
    private const string Api = "/api/{apiVersion}/Kiosk/Payment/Verification/";
    private static readonly JsonNodeOptions CaseInsensitive = new() { PropertyNameCaseInsensitive = true };
    private static readonly string[] MethodNames = ["DiiaQr", "DiiaQrSign", "DiiaQrInTwoStep"];

    private sealed record Service(string[] Methods, string[] DocumentTypes);

    private sealed record Verification(long VerificationId, long[] PayIds, Service Service, int Step, Verification First);

    private sealed record Request(Guid RequestId, long VerificationId, string Kind, int? DocumentTypeId, string Link)
    {
        public string ClientFullName { get; set; }
    }

    public static void Map(WebApplication app)
    {
        var services = new ConcurrentDictionary<int, Service>();
        var verifications = new ConcurrentDictionary<long, Verification>();
        var requests = new ConcurrentDictionary<Guid, Request>();
        long nextId = 0;
        Request Done(long verificationId) => requests.Values.FirstOrDefault(r => r.VerificationId == verificationId && r.ClientFullName != null);
        bool Verified(long payId) => verifications.Values.Any(v => v.Step == v.Service.Methods.Length - 1 && v.PayIds.Contains(payId) && Done(v.VerificationId) != null);
        async Task<JsonNode> Body(HttpRequest request) => (await JsonNode.ParseAsync(request.Body, CaseInsensitive))!;
        // The replies are read with Newtonsoft.Json, whose ResponseCode check is case-sensitive.
        IResult Reply(ApiStatusCode code, JsonObject members)
        {
            members["ResponseCode"] = (int)code;
            return Results.Text(members.ToJsonString(), "application/json");
        }

        app.MapPost("/stub/verification-required", (int serviceId, string methods = null, string documentTypes = null) =>
            Results.Json(services[serviceId] = new Service((methods ?? "DiiaQr").Split(','), documentTypes?.Split(',') ?? [])));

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

        Verification Add(long[] payIds, Service service, int step, Verification first) =>
            verifications.GetOrAdd(Interlocked.Increment(ref nextId), id => new Verification(id, payIds, service, step, first));

        app.MapPost(Api + "Services", async (HttpRequest request) =>
        {
            var payments = (await Body(request))["UserServiceVerifications"]!.AsArray();
            var payIds = payments.Select(s => s!["PayId"]!.GetValue<long>()).ToArray();
            var service = services.GetValueOrDefault(payments[0]!["ServiceId"]!.GetValue<int>()) ?? new Service(["DiiaQr"], []);
            var verification = verifications.Values.FirstOrDefault(v => v.Step == 0 && v.PayIds.SequenceEqual(payIds)) ?? Add(payIds, service, 0, null);
            var method = verification.Service.Methods[0];
            return Reply(ApiStatusCode.Ok, new JsonObject
            {
                ["VerificationId"] = verification.VerificationId, ["VerificationAllowed"] = true, ["TotalPayMax"] = 50000,
                ["VerificationMethods"] = new JsonArray(new JsonObject
                {
                    ["VerificationTypeId"] = Array.IndexOf(MethodNames, method) + 1, ["VerificationMethodName"] = method,
                    ["AvaliableVerificationDocumentTypes"] = new JsonArray(verification.Service.DocumentTypes.Select((name, i) =>
                        (JsonNode)new JsonObject { ["DocumentTypeId"] = i + 1, ["DocumentTypeName"] = name }).ToArray()),
                }),
                ["VerifiedServices"] = new JsonArray(), ["CategoriesLimits"] = new JsonArray(),
            });
        });

        JsonObject Qr(Request request) => new() { ["Type"] = "QrProperty", ["Key"] = "diia_qr", ["Value"] = request.Link, ["QrValidityPeriod"] = 180 };

        app.MapPost(Api + "FieldsToFill", async (HttpRequest request) =>
        {
            var body = await Body(request);
            if (!verifications.TryGetValue(body["VerificationId"]!.GetValue<long>(), out var verification))
                return Reply(ApiStatusCode.NotFound, new JsonObject { ["Message"] = "Верифікацію не знайдено" });
            int? documentTypeId = body["Fields"]?["SelectedVerificationDocTypeId"]?.GetValue<int>();
            if (verification.Step == 0 && verification.Service.DocumentTypes.Length > 0 && !(documentTypeId >= 1 && documentTypeId <= verification.Service.DocumentTypes.Length))
                return Reply(ApiStatusCode.ValidationFailed, new JsonObject { ["Message"] = "Оберіть документ" });
            var id = Guid.NewGuid();
            string kind = verification.Step == 0 && verification.Service.Methods[0] != "DiiaQrSign" ? "sharing" : "signing";
            var sharing = requests[id] = new Request(id, verification.VerificationId, kind, verification.Step == 0 ? documentTypeId : null,
                $"https://diia.app/acquirers/document-{kind}?requestId={id:N}");
            return Reply(ApiStatusCode.Ok, new JsonObject { ["Properties"] = new JsonArray(Qr(sharing)) });
        });

        app.MapPost(Api + "ValidateFields", async (HttpRequest request) =>
        {
            long verificationId = (await Body(request))["VerificationId"]?.GetValue<long>() ?? 0;
            var sharing = requests.Values.Where(r => r.VerificationId == verificationId).OrderBy(r => r.ClientFullName == null).FirstOrDefault();
            if (sharing is null)
                return Reply(ApiStatusCode.NotFound, new JsonObject { ["Message"] = "Верифікацію не знайдено" });
            if (sharing.ClientFullName is null)
                return Reply(ApiStatusCode.Ok, new JsonObject { ["Properties"] = new JsonArray(Qr(sharing)) });
            var done = new JsonObject { ["Properties"] = new JsonArray(), ["ClientFullName"] = sharing.ClientFullName };
            var verification = verifications[verificationId];
            if (verification.Step + 1 < verification.Service.Methods.Length)
            {
                var next = verifications.Values.FirstOrDefault(v => v.First == (verification.First ?? verification) && v.Step == verification.Step + 1)
                    ?? Add(verification.PayIds, verification.Service, verification.Step + 1, verification.First ?? verification);
                done["LoadNextVerificationPage"] = verification.Service.Methods[next.Step];
                done["NewVerificationId"] = next.VerificationId;
            }
            return Reply(ApiStatusCode.Ok, done);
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
