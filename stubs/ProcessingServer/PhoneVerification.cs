/*
 * The stand-in processing server's side of the client's phone number confirmation by SMS code
 * (POST .../ClientVerification/PhoneNumberVerification(/Zip), an InValidateArgs; the Zip route's
 * body is a JSON base64 string of a zip whose first entry is the DataContract XML of it):
 *   try_send_telegram_code, confirm_ft_call, generate_otp_code_ft, resend_generate_otp_code_ft
 *       -> a new 4-digit code "sent by SMS" to the phone of Props fin_tel_number (or tel_number);
 *          ValidateResult true with the variable use_sms_for_payment_confirm=1
 *   validate_otp_code_ft -> ValidateResult true with client_confirmed=1 when Props otp_code_ft is the
 *          code last sent to that phone; otherwise false with a message and error_code=1000005 (the
 *          code the kiosk's code pages read as a wrong code)
 *   any other type       -> ValidateResult false with a message
 *   GET /stub/sms        the SMS sent so far, as [{Phone, Code}], oldest first
 */
using System.Collections.Concurrent;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text.Json.Nodes;
using System.Xml.Linq;

static class PhoneVerification
{
    private const string Api = "/api/{apiVersion}/Kiosk/ClientVerification/PhoneNumberVerification";
    private static readonly string[] SendCode = ["try_send_telegram_code", "confirm_ft_call", "generate_otp_code_ft", "resend_generate_otp_code_ft"];

    public static void Map(WebApplication app)
    {
        var codes = new ConcurrentDictionary<string, string>();
        var sent = new ConcurrentQueue<object>();

        app.MapGet("/stub/sms", () => Results.Json(sent.ToArray()));
        app.MapPost(Api, async (HttpRequest request) => Answer(XDocument.Load(request.Body)));
        app.MapPost(Api + "/Zip", async (HttpRequest request) =>
        {
            var zip = (await request.ReadFromJsonAsync<byte[]>())!;
            using var archive = new ZipArchive(new MemoryStream(zip));
            await using var entry = archive.Entries[0].Open();
            return Answer(XDocument.Load(entry));
        });

        IResult Answer(XDocument args)
        {
            string Element(string name) => args.Root!.Elements().FirstOrDefault(e => e.Name.LocalName == name)?.Value;
            var props = args.Root!.Elements().FirstOrDefault(e => e.Name.LocalName == "properties")?.Elements()
                .ToDictionary(p => p.Elements().First(e => e.Name.LocalName == "Key").Value, p => p.Elements().First(e => e.Name.LocalName == "Value").Value)
                ?? [];
            string type = Element("requestType");
            string phone = props.GetValueOrDefault("fin_tel_number") ?? props.GetValueOrDefault("tel_number");
            if (phone is null)
                return Refused("Номер телефону не вказано");
            if (SendCode.Contains(type))
            {
                string code = RandomNumberGenerator.GetInt32(10000).ToString("D4");
                codes[phone] = code;
                sent.Enqueue(new { Phone = phone, Code = code });
                return Results.Json(new { ValidateResult = true, Vars = new[] { new { Name = "use_sms_for_payment_confirm", Value = "1" } } });
            }
            if (type != "validate_otp_code_ft")
                return Refused("Тип запиту не підтримується");
            return codes.TryGetValue(phone, out var expected) && props.GetValueOrDefault("otp_code_ft") == expected
                ? Results.Json(new { ValidateResult = true, Vars = new[] { new { Name = "client_confirmed", Value = "1" } } })
                : Refused("Невірний код підтвердження", new { Name = "error_code", Value = "1000005" });
        }
    }

    private static IResult Refused(string message, params object[] vars) =>
        Results.Json(new { ValidateResult = false, ValidateMessage = message, Vars = vars });
}
