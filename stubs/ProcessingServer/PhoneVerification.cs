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
 * and of the refund of a delivered payment, confirmed the same way (JSON bodies):
 *   POST .../Payment/Refund/RefundPayment {PayId, PhoneNumber}
 *       -> a new 6-digit code sent by SMS to that phone, Result true with ConfirmMethod 1 (SMS), when the
 *          payment was delivered and is not refunded yet; otherwise Result false with an ErrorMessage
 *   POST .../Payment/Refund/RefundPaymentSmsConfirm {PayId, PhoneNumber, OtpCode}
 *       -> the payment refunded: Result true with RefundedPayments [{PayId, RefundId, Receipt}], when
 *          OtpCode is the code last sent to that phone; otherwise Result false with an ErrorMessage
 * A refunded payment is no longer offered for a refund (Refunded, read by Payment/Info).
 */
using System.Collections.Concurrent;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text.Json.Nodes;
using System.Xml.Linq;

static class PhoneVerification
{
    private const string Api = "/api/{apiVersion}/Kiosk/ClientVerification/PhoneNumberVerification";
    private const string Refund = "/api/{apiVersion}/Kiosk/Payment/Refund/";
    private static readonly string[] SendCode = ["try_send_telegram_code", "confirm_ft_call", "generate_otp_code_ft", "resend_generate_otp_code_ft"];
    private static readonly ConcurrentDictionary<long, long> refunds = new();

    public static bool Refunded(long payId) => refunds.ContainsKey(payId);

    public static void Map(WebApplication app, Func<long, bool> delivered)
    {
        var codes = new ConcurrentDictionary<string, string>();
        var sent = new ConcurrentQueue<object>();
        string Send(string phone, int digits = 4)
        {
            string code = RandomNumberGenerator.GetInt32((int)Math.Pow(10, digits)).ToString("D" + digits);
            codes[phone] = code;
            sent.Enqueue(new { Phone = phone, Code = code });
            return code;
        }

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
                Send(phone);
                return Results.Json(new { ValidateResult = true, Vars = new[] { new { Name = "use_sms_for_payment_confirm", Value = "1" } } });
            }
            if (type != "validate_otp_code_ft")
                return Refused("Тип запиту не підтримується");
            return codes.TryGetValue(phone, out var expected) && props.GetValueOrDefault("otp_code_ft") == expected
                ? Results.Json(new { ValidateResult = true, Vars = new[] { new { Name = "client_confirmed", Value = "1" } } })
                : Refused("Невірний код підтвердження", new { Name = "error_code", Value = "1000005" });
        }

        app.MapPost(Refund + "RefundPayment", async (HttpRequest request) =>
        {
            var args = await JsonNode.ParseAsync(request.Body, CaseInsensitive);
            long payId = args!["PayId"]!.GetValue<long>();
            if (!delivered(payId) || Refunded(payId))
                return Results.Json(new { Result = false, ErrorMessage = "Платіж не можна відкликати" });
            Send(args["PhoneNumber"]!.GetValue<string>(), 6);
            return Results.Json(new { Result = true, ConfirmMethod = 1 });
        });
        app.MapPost(Refund + "RefundPaymentSmsConfirm", async (HttpRequest request) =>
        {
            var args = await JsonNode.ParseAsync(request.Body, CaseInsensitive);
            long payId = args!["PayId"]!.GetValue<long>();
            string phone = args["PhoneNumber"]!.GetValue<string>();
            if (!codes.TryGetValue(phone, out var expected) || args["OtpCode"]?.GetValue<string>() != expected)
                return Results.Json(new { Result = false, ErrorMessage = "Невірний код підтвердження" });
            codes.TryRemove(phone, out _);
            if (!delivered(payId) || !refunds.TryAdd(payId, refunds.Count + 1))
                return Results.Json(new { Result = false, ErrorMessage = "Платіж не можна відкликати" });
            return Results.Json(new
            {
                Result = true,
                RefundedPayments = new[] { new { PayId = payId, RefundId = refunds[payId], Receipt = $"<check>Refund {refunds[payId]}\nPayment {payId}\n</check>" } }
            });
        });
    }

    private static readonly JsonNodeOptions CaseInsensitive = new() { PropertyNameCaseInsensitive = true };

    private static IResult Refused(string message, params object[] vars) =>
        Results.Json(new { ValidateResult = false, ValidateMessage = message, Vars = vars });
}
