/*
 * The stand-in processing server's side of payment details validation and of the payment routes
 * the kiosk encrypts. Its state lives in memory for the run:
 *   POST /stub/accounts                  a customer account of the back office, e.g.
 *                                        {"ServiceID":7,"Props":{"account":"1234"},"Vars":{"client_name":"Shevchenko"}}
 *   POST /stub/certificates?kioskId=N    the kiosk's certificate (its DER bytes as a JSON base64 string)
 *   POST .../Payment/Validate            -> OutValidateArgs: ValidateResult true, with the account's Vars,
 *                                           when an account of that ServiceID has every one of its Props
 *                                           in the request (the first such, in the order given); otherwise
 *                                           false, with a message
 *   POST .../ClientFullName/ConfirmClientFullName(/Zip)
 *                                        -> ValidateResult true: like a sign-in service, it confirms every client's
 *                                           full name, with the variable full_name_comfirmed=1
 * Over plain http the kiosk sends the bodies of its default payment routes as {"Data": base64} of
 * DSTU 7624 (Kalyna-256, CBC, PKCS#7) ciphertext (header IsEncryptedRequest) and asks for the reply
 * in the same form (header EncryptResponse). The key is the one the kiosk derives from the RSA
 * modulus of its certificate: PBKDF2 (SHA-256, 1000 rounds) with the 16-byte salt sent before the
 * 32-byte IV. The certificate is the one registered for the request's KioskId; a request of a kiosk
 * without one, or one that does not decrypt, gets 400 with an ErrorResponse (BadRequestData).
 */
using System.Collections.Concurrent;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Xml.Linq;
using Garvifen.BusinessObjects.KioskApi;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Paddings;
using Org.BouncyCastle.Crypto.Parameters;

static class Payments
{
    private const string Api = "/api/{apiVersion}/Kiosk";
    private const int SaltBytes = 16;
    private const int BlockBytes = 32;
    private static readonly JsonNodeOptions CaseInsensitive = new() { PropertyNameCaseInsensitive = true };

    public static void Map(WebApplication app, ConcurrentQueue<(string Route, string Body)> received)
    {
        var accounts = new ConcurrentQueue<JsonObject>();
        var moduli = new ConcurrentDictionary<string, byte[]>();

        app.Use(async (context, next) =>
        {
            var request = context.Request;
            bool decrypt = request.Headers.ContainsKey("IsEncryptedRequest");
            bool encrypt = request.Headers.ContainsKey("EncryptResponse");
            if (!decrypt && !encrypt)
            {
                await next();
                return;
            }

            if (!moduli.TryGetValue(request.Headers["KioskId"].ToString(), out var modulus))
            {
                await Refuse(context, "Сертифікат кіоску не зареєстровано");
                return;
            }

            if (decrypt)
            {
                try
                {
                    var wrapped = await JsonNode.ParseAsync(request.Body);
                    var plain = Dstu7624(false, modulus, Convert.FromBase64String(wrapped!["Data"]!.GetValue<string>()));
                    request.Body = new MemoryStream(plain);
                    request.ContentLength = plain.Length;
                }
                catch (Exception)
                {
                    await Refuse(context, "Тіло запиту не розшифровано");
                    return;
                }
            }

            if (!encrypt)
            {
                await next();
                return;
            }

            var original = context.Response.Body;
            using var buffer = new MemoryStream();
            context.Response.Body = buffer;
            await next();
            context.Response.Body = original;
            context.Response.ContentLength = null;
            await context.Response.WriteAsJsonAsync(new { Data = Convert.ToBase64String(Dstu7624(true, modulus, buffer.ToArray())) });
        });

        app.MapPost("/stub/certificates", async (string kioskId, HttpRequest request) =>
        {
            using var certificate = X509CertificateLoader.LoadCertificate(await request.ReadFromJsonAsync<byte[]>());
            using var rsa = certificate.GetRSAPublicKey();
            moduli[kioskId] = rsa!.ExportParameters(false).Modulus;
            return Results.Ok();
        });
        app.MapPost("/stub/accounts", async (HttpRequest request) =>
        {
            var account = (await ReadAsync(request))!.AsObject();
            accounts.Enqueue(account);
            return Results.Json(account);
        });

        app.MapPost(Api + "/Payment/Validate", async (HttpRequest request) =>
        {
            var args = (await ReadAsync(request, received, "Payment/Validate"))!.AsObject();
            var props = args["Props"]?.AsObject();
            var account = accounts.FirstOrDefault(a =>
                a["ServiceID"]?.GetValue<int>() == args["ServiceID"]?.GetValue<int>()
                && a["Props"]!.AsObject().All(p => props?[p.Key]?.GetValue<string>() == p.Value!.GetValue<string>()));
            return account is null
                ? Results.Json(new { ValidateResult = false, ValidateMessage = "Рахунок не знайдено", Vars = Array.Empty<object>() })
                : Results.Json(new
                {
                    ValidateResult = true,
                    Vars = account["Vars"]?.AsObject().Select(v => new { Name = v.Key, Value = v.Value!.GetValue<string>() }).ToArray()
                           ?? []
                });
        });
        foreach (string route in new[]
                 {
                     "ClientFullName/ConfirmClientFullName", "ClientFullName/ConfirmClientFullName/Zip"
                 })
        {
            app.MapPost(Api + "/" + route, async (HttpRequest request) =>
            {
                await ReadAsync(request, received, route);
                // The kiosk reads a full name as confirmed from the variable the server sets.
                return Results.Json(new { ValidateResult = true, Vars = route.StartsWith("ClientFullName")
                    ? new[] { new { Name = "full_name_comfirmed", Value = "1" } } : [] });
            });
        }
    }

    /// <summary>
    /// The body, kept under the route when it is the kiosk's; names match whatever their case.
    /// </summary>
    private static async Task<JsonNode> ReadAsync(HttpRequest request, ConcurrentQueue<(string Route, string Body)> received = null, string route = null)
    {
        using var reader = new StreamReader(request.Body);
        string body = await reader.ReadToEndAsync();
        received?.Enqueue((route, body));
        return JsonNode.Parse(body, CaseInsensitive);
    }

    private static Task Refuse(HttpContext context, string message)
    {
        context.Response.StatusCode = StatusCodes.Status400BadRequest;
        return context.Response.WriteAsJsonAsync(new { ResponseCode = (int)ApiStatusCode.BadRequestData, Message = message });
    }

    /// <summary>
    /// Lets answer reply to a decrypted POST .../Kiosk/Payment/Validate before the accounts do: the body is read
    /// once, parsed, and handed on to the next step when answer returns false.
    /// </summary>
    public static void UseValidate(WebApplication app, Func<HttpContext, JsonObject, string, Task<bool>> answer)
    {
        app.Use(async (context, next) =>
        {
            var request = context.Request;
            if (!HttpMethods.IsPost(request.Method) || request.Path.Value?.EndsWith("/Kiosk/Payment/Validate", StringComparison.OrdinalIgnoreCase) != true)
            {
                await next();
                return;
            }

            var buffer = new MemoryStream();
            await request.Body.CopyToAsync(buffer);
            buffer.Position = 0;
            request.Body = buffer;
            string body = Encoding.UTF8.GetString(buffer.ToArray());
            if (JsonNode.Parse(body, CaseInsensitive) is not JsonObject args || !await answer(context, args, body))
                await next();
        });
    }

    /// <summary>
    /// Lets answer reply to a POST ending in route whose body is zipped (a JSON base64 string of a zip whose first
    /// entry is the DataContract XML of the request's InValidateArgs): the body is read once, its XML root handed to
    /// answer, and the body handed on to the next step when answer returns false.
    /// </summary>
    public static void UseZip(WebApplication app, string route, Func<HttpContext, XElement, Task<bool>> answer)
    {
        app.Use(async (context, next) =>
        {
            var request = context.Request;
            if (!HttpMethods.IsPost(request.Method) || request.Path.Value?.EndsWith(route, StringComparison.OrdinalIgnoreCase) != true)
            {
                await next();
                return;
            }

            var buffer = new MemoryStream();
            await request.Body.CopyToAsync(buffer);
            request.Body = buffer;
            XElement args;
            using (var zip = new ZipArchive(new MemoryStream(JsonSerializer.Deserialize<byte[]>(buffer.ToArray())!)))
            await using (var entry = zip.Entries[0].Open())
                args = XDocument.Load(entry).Root!;
            buffer.Position = 0;
            if (!await answer(context, args))
                await next();
        });
    }

    /// <summary>The value of args' member of that data member name.</summary>
    public static string Member(XElement args, string name) => args?.Elements().FirstOrDefault(e => e.Name.LocalName == name)?.Value;

    /// <summary>
    /// Salt, IV and ciphertext in one array, as the kiosk writes them.
    /// </summary>
    private static byte[] Dstu7624(bool encrypt, byte[] modulus, byte[] input)
    {
        var salt = encrypt ? RandomNumberGenerator.GetBytes(SaltBytes) : input[..SaltBytes];
        var iv = encrypt ? RandomNumberGenerator.GetBytes(BlockBytes) : input[SaltBytes..(SaltBytes + BlockBytes)];
        var key = Rfc2898DeriveBytes.Pbkdf2(modulus, salt, 1000, HashAlgorithmName.SHA256, BlockBytes);
        var cipher = new PaddedBufferedBlockCipher(new CbcBlockCipher(new Dstu7624Engine(BlockBytes * 8)), new Pkcs7Padding());
        cipher.Init(encrypt, new ParametersWithIV(new KeyParameter(key), iv));
        return encrypt
            ? [.. salt, .. iv, .. cipher.DoFinal(input)]
            : cipher.DoFinal(input[(SaltBytes + BlockBytes)..]);
    }
}
