/*
 * The stand-in processing server's side of the kiosk services (service cards, to-dos, client
 * certificates, mail settings, card tokens). Its state lives in memory for the run:
 *   GET  .../ServiceCard/Pepper         -> {"Pepper": one random base64 pepper of the run}
 *   POST .../ServiceCard/Register/Zip   -> keeps the registration (a zipped DataContract, as base64)
 *   GET  .../ServiceCard/Zip?version=V  -> the approved cards, zipped, or Unchanged when V is their
 *                                          version (the sorted registration ids, SHA-256)
 *   POST .../ServiceCard/Lookup         -> the approved cards with that hash
 *   GET  .../Setting/User               -> the engineers and collectors the back office set
 *   POST .../KioskToDo/GetKioskToDoItems -> the to-dos the kiosk does not hold yet
 *   POST .../KioskToDo/SendToDos        -> takes the kiosk's answers into the to-dos
 *   POST .../GenerateNewCertificate/Zip, GenerateCertificate/Zip, GenerateCertificate/NewKioskZip
 *                                       -> a PKCS#12 (password: the kiosk id) with the run's CA as
 *                                          "Root" and the certificate issued for the request's CSR;
 *                                          the first two refuse (401) a login and password not
 *                                          among the users
 *   GET  .../Setting/SmtpClient         -> the mail server given with --smtp host:port and the
 *                                          kiosk's mail account (its sender) with --smtp-user
 *   GET  .../Bank/GetCardNumberFromToken?token=T -> {"RealCardNumber": the number given for T}
 * Its own routes, the back office's part:
 *   POST /stub/service-cards/approve?registrationId=R   approve a registered card
 *   POST /stub/users            set the users (a JSON array of User under its data member names)
 *   POST /stub/todos            add a to-do ({"KioskTaskId":1,"Message":"..."}); GET lists them
 *   POST /stub/card-tokens?token=T&number=N             the real number behind a wallet token
 */
using System.Collections.Concurrent;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Xml.Linq;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

static class KioskServices
{
    private const string Api = "/api/{apiVersion}/Kiosk";

    public static void Map(WebApplication app)
    {
        var pepper = Convert.ToBase64String(RandomNumberGenerator.GetBytes(16));
        var cards = new ConcurrentDictionary<string, Dictionary<string, string>>();
        var todos = new ConcurrentDictionary<long, JsonObject>();
        var tokens = new ConcurrentDictionary<string, string>();
        JsonNode users = new JsonArray();
        var authority = new Lazy<(AsymmetricCipherKeyPair Keys, X509Certificate Root)>(NewAuthority);

        List<Dictionary<string, string>> Approved() => cards.Values.Where(c => c.ContainsKey("ApprovedAt")).ToList();

        app.MapGet(Api + "/Setting/ServiceCard/Pepper", () => Results.Json(new { Pepper = pepper }));
        app.MapPost(Api + "/Setting/ServiceCard/Register/Zip", async (HttpRequest request) =>
        {
            var card = Unzip(await request.ReadFromJsonAsync<byte[]>()).Root!.Elements()
                .ToDictionary(e => e.Name.LocalName, e => e.Value);
            cards[card["RegistrationId"]] = card;
            return Results.Ok();
        });
        app.MapGet(Api + "/Setting/ServiceCard/Zip", (string version) =>
        {
            var approved = Approved();
            string current = Version(approved.Select(c => c["RegistrationId"]));
            var list = new XElement("Cards", approved.Select(c => new XElement("ServiceCardInfo",
                c.OrderBy(p => p.Key, StringComparer.Ordinal).Select(p => new XElement(p.Key, p.Value)))));
            var response = version == current
                ? new XElement("ServiceCardListResponse", new XElement("Unchanged", "true"), new XElement("Version", current))
                : new XElement("ServiceCardListResponse", list, new XElement("Unchanged", "false"), new XElement("Version", current));
            return Results.Json(Zip(response));
        });
        app.MapPost(Api + "/Setting/ServiceCard/Lookup", async (HttpRequest request) =>
        {
            var hash = (await request.ReadFromJsonAsync<JsonObject>())?["CardHash"]?.GetValue<string>();
            return Results.Json(Approved().Where(c => string.Equals(c["CardHash"], hash, StringComparison.OrdinalIgnoreCase))
                .Select(c => c.ToDictionary(p => p.Key, p => (object)(p.Key is "UserId" ? int.Parse(p.Value) : p.Key is "IsToken" ? bool.Parse(p.Value) : p.Value))));
        });
        app.MapPost("/stub/service-cards/approve", (string registrationId) =>
        {
            if (!cards.TryGetValue(registrationId, out var card))
                return Results.NotFound();
            card["ApprovedAt"] = DateTime.UtcNow.ToString("o");
            return Results.Ok();
        });

        app.MapPost("/stub/users", async (HttpRequest request) => Results.Json(users = await JsonNode.ParseAsync(request.Body)));
        app.MapGet(Api + "/Setting/User", () => Results.Json(users));

        app.MapPost("/stub/todos", async (HttpRequest request) =>
        {
            var todo = (await request.ReadFromJsonAsync<JsonObject>())!;
            todos[todo["KioskTaskId"]!.GetValue<long>()] = todo;
            return Results.Json(todo);
        });
        app.MapGet("/stub/todos", () => Results.Json(todos.Values.OrderBy(t => t["KioskTaskId"]!.GetValue<long>())));
        app.MapPost(Api + "/KioskToDo/GetKioskToDoItems", async (HttpRequest request) =>
        {
            var held = (await request.ReadFromJsonAsync<JsonObject>())?["AvailiablesToDos"]?.AsArray()
                .Select(n => n!.GetValue<long>()).ToHashSet() ?? [];
            return Results.Json(todos.Values.Where(t => !held.Contains(t["KioskTaskId"]!.GetValue<long>())));
        });
        app.MapPost(Api + "/KioskToDo/SendToDos", async (HttpRequest request) =>
        {
            var items = (await request.ReadFromJsonAsync<JsonObject>())?["Items"]?.AsArray() ?? [];
            foreach (var item in items)
            {
                if (todos.TryGetValue(item!["ToDoId"]!.GetValue<long>(), out var todo))
                {
                    todo["StatusId"] = item["ToDoStatusId"]!.GetValue<int>();
                    todo["UserId"] = item["UserId"]?.GetValue<long>();
                }
            }
            return Results.Ok();
        });

        foreach (string route in new[] { "GenerateNewCertificate/Zip", "GenerateCertificate/Zip", "GenerateCertificate/NewKioskZip" })
        {
            app.MapPost(Api + "/Command/" + route, async (HttpRequest request) =>
            {
                // The service menu's requests carry the engineer's login and password (UserInfo:
                // base64 of "login||password"); the back office checks them against its users.
                if (route != "GenerateCertificate/NewKioskZip" && !KnownUser(users, request.Headers["UserInfo"].ToString()))
                    return Results.Text("Невірний логін або пароль", statusCode: 401);
                var args = Unzip(await request.ReadFromJsonAsync<byte[]>()).Root!;
                string kioskId = args.Element("KioskID")!.Value;
                var csr = new Pkcs10CertificationRequest(Convert.FromBase64String(string.Concat(args.Element("CsrPem")!.Value
                    .Split('\n').Where(l => !l.StartsWith("-----")).Select(l => l.Trim()))));
                if (!csr.Verify())
                    return Results.BadRequest("Підпис запиту недійсний");
                var (keys, root) = authority.Value;
                var issued = Issue(keys, root.SubjectDN, csr.GetCertificationRequestInfo().Subject, csr.GetPublicKey());
                Pkcs12Store bundle = new Pkcs12StoreBuilder().Build();
                bundle.SetCertificateEntry("Root", new X509CertificateEntry(root));
                bundle.SetCertificateEntry(csr.GetCertificationRequestInfo().Subject.ToString(), new X509CertificateEntry(issued));
                using var stream = new MemoryStream();
                bundle.Save(stream, kioskId.ToCharArray(), new SecureRandom());
                return Results.Json(stream.ToArray());
            });
        }

        app.MapGet(Api + "/Setting/SmtpClient", (IConfiguration configuration) =>
        {
            string[] smtp = (configuration["smtp"] ?? string.Empty).Split(':');
            return smtp.Length == 2
                ? Results.Json(new { Host = smtp[0], Port = int.Parse(smtp[1]), Username = configuration["smtp-user"], Ssl = false })
                : Results.Json(new { Port = 0, Ssl = false });
        });

        app.MapPost("/stub/card-tokens", (string token, string number) => Results.Json(tokens[token] = number));
        app.MapGet(Api + "/Payment/Bank/GetCardNumberFromToken", (string token) =>
            Results.Json(new { RealCardNumber = tokens.TryGetValue(token, out var number) ? number : null }));
    }

    /// <summary>A user the back office set, with this login and password (kept as its MD5).</summary>
    private static bool KnownUser(JsonNode users, string userInfo)
    {
        string[] credentials = Encoding.UTF8.GetString(Convert.FromBase64String(userInfo)).Split("||");
        string hash = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(credentials[^1])));
        return users.AsArray().Any(user => (string)user?["userLogin"] == credentials[0]
            && string.Equals((string)user?["userPassword"], hash, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// The kiosk's archives: one zip entry holding the object as DataContract XML, sent as a JSON
    /// base64 byte array.
    /// </summary>
    private static XDocument Unzip(byte[] data)
    {
        using var zip = new ZipArchive(new MemoryStream(data));
        using var entry = zip.Entries[0].Open();
        return XDocument.Load(entry);
    }

    internal static byte[] Zip(XElement root)
    {
        using var stream = new MemoryStream();
        using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
        using (var entry = zip.CreateEntry("main").Open())
        {
            root.Save(entry, SaveOptions.DisableFormatting);
        }
        return stream.ToArray();
    }

    /// <summary>
    /// The version the kiosk computes: its registration ids sorted, each followed by a newline,
    /// SHA-256 in lowercase hex.
    /// </summary>
    private static string Version(IEnumerable<string> registrationIds) =>
        Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(
            string.Concat(registrationIds.Order(StringComparer.Ordinal).Select(id => id + "\n"))))).ToLowerInvariant();

    private static (AsymmetricCipherKeyPair, X509Certificate) NewAuthority()
    {
        var generator = new RsaKeyPairGenerator();
        generator.Init(new KeyGenerationParameters(new SecureRandom(), 2048));
        var keys = generator.GenerateKeyPair();
        var name = new X509Name("CN=Processing stand-in CA");
        return (keys, Issue(keys, name, name, keys.Public));
    }

    private static X509Certificate Issue(AsymmetricCipherKeyPair issuerKeys, X509Name issuer, X509Name subject, AsymmetricKeyParameter publicKey)
    {
        var generator = new X509V3CertificateGenerator();
        generator.SetSerialNumber(BigInteger.ProbablePrime(120, new SecureRandom()));
        generator.SetIssuerDN(issuer);
        generator.SetSubjectDN(subject);
        generator.SetNotBefore(DateTime.UtcNow.AddMinutes(-5));
        generator.SetNotAfter(DateTime.UtcNow.AddYears(1));
        generator.SetPublicKey(publicKey);
        return generator.Generate(new Asn1SignatureFactory("SHA256WithRSA", issuerKeys.Private));
    }
}
