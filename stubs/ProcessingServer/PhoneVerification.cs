/*
 * The stand-in processing server's side of the client's phone number confirmation by SMS code
 * (POST .../ClientVerification/PhoneNumberVerification(/Zip), an InValidateArgs; the Zip route's
 * body is a JSON base64 string of a zip whose first entry is the DataContract XML of it):
 *   try_send_telegram_code, confirm_ft_call, generate_otp_code_ft, resend_generate_otp_code_ft
 *       -> a new 4-digit code "sent by SMS" to the phone of Props fin_tel_number (or tel_number);
 *          ValidateResult true with the variable use_sms_for_payment_confirm=1 (try_send_telegram_code
 *          to a phone with Telegram: the code sent there, with use_telegram_code_enter=1)
 *   confirm_ft_recall -> the way of Props force_cns_method (the kiosk's choose-method popup):
 *          telegram_cns_method: as try_send_telegram_code; for a phone without Telegram, refused with the
 *          server's bot link (telegram_qr_cns_confirm, the kiosk's QR) and its client_cns_id;
 *          call_me_cns_method: a call to the phone from a number whose last 4 digits are a new code, with
 *          use_last_digits_of_сalling_number_enter=1, or, for a phone whose operator puts calls through
 *          with a voice, that says the code, with use_ivr_code_enter=1 (call_number_of_attempts the calls
 *          made to it); call_yourself_cns_method: a code said when the payer calls the server, with
 *          use_сall_yourself_method=1
 *   validate_otp_code_ft -> ValidateResult true with client_confirmed=1 when Props otp_code_ft is the
 *          code last sent to that phone; otherwise false with a message and error_code=1000005 (the
 *          code the kiosk's code pages read as a wrong code)
 *   any other type       -> ValidateResult false with a message
 *   POST .../Messages/MessagePoll/CheckTelegramIdentifcation {CnsId} -> once the phone of that bot link
 *          has Telegram (the payer opened the link), the code sent there: CodeSender 1 (Telegram), poll ended
 *   GET /stub/sms        the codes given so far, as [{Phone, Code, Way, From}], oldest first (Way: sms,
 *                        telegram, call, voice, dictated; From: the number that called the payer)
 *   POST /stub/phones {Phone, Telegram, Voice}  a payer's phone: with a Telegram account; its operator's
 *                        calls say the code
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
        var calls = new ConcurrentDictionary<string, int>();
        var sent = new ConcurrentQueue<object>();
        var phones = new ConcurrentDictionary<string, JsonNode>();
        var botLinks = new ConcurrentDictionary<long, string>();
        bool Has(string phone, string what) => phones.TryGetValue(phone, out var node) && node[what]?.GetValue<bool>() == true;
        string Send(string phone, int digits = 4, string way = "sms", string from = null)
        {
            string code = RandomNumberGenerator.GetInt32((int)Math.Pow(10, digits)).ToString("D" + digits);
            codes[phone] = code;
            sent.Enqueue(new { Phone = phone, Code = code, Way = way, From = from is null ? null : from + code });
            return code;
        }

        app.MapGet("/stub/sms", () => Results.Json(sent.ToArray()));
        app.MapPost("/stub/phones", async (HttpRequest request) =>
        {
            var phone = (await JsonNode.ParseAsync(request.Body, CaseInsensitive))!;
            phones[phone["Phone"]!.GetValue<string>()] = phone;
        });
        app.MapPost("/api/{apiVersion}/Kiosk/Messages/MessagePoll/CheckTelegramIdentifcation", async (HttpRequest request) =>
        {
            long cnsId = (await JsonNode.ParseAsync(request.Body, CaseInsensitive))!["CnsId"]!.GetValue<long>();
            if (!botLinks.TryGetValue(cnsId, out var phone) || !Has(phone, "Telegram") || !botLinks.TryRemove(cnsId, out _))
                return Results.Json(new { NeedEndPoll = false, CodeSender = 0 });
            Send(phone, way: "telegram");
            return Results.Json(new { NeedEndPoll = true, CodeSender = 1, ClientCnsId = cnsId });
        });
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
            string method = props.GetValueOrDefault("force_cns_method");
            if (type == "try_send_telegram_code" && Has(phone, "Telegram") || type == "confirm_ft_recall" && method == "telegram_cns_method")
            {
                if (!Has(phone, "Telegram"))
                {
                    long cnsId = RandomNumberGenerator.GetInt32(1, int.MaxValue);
                    botLinks[cnsId] = phone;
                    return Refused("Номер не зареєстровано в Telegram", new { Name = "telegram_qr_cns_confirm", Value = $"https://t.me/stand_in_bot?start=cnsId={cnsId}" },
                        new { Name = "client_cns_id", Value = cnsId.ToString() });
                }
                Send(phone, way: "telegram");
                return Answered("use_telegram_code_enter");
            }
            if (SendCode.Contains(type))
            {
                Send(phone);
                return Answered("use_sms_for_payment_confirm");
            }
            if (type == "confirm_ft_recall" && method == "call_me_cns_method")
            {
                Send(phone, way: Has(phone, "Voice") ? "voice" : "call", from: "+38 (044) 590 ");
                calls.AddOrUpdate(phone, 1, (_, count) => count + 1);
                return Answered(Has(phone, "Voice") ? "use_ivr_code_enter" : "use_last_digits_of_сalling_number_enter",
                    new { Name = "call_number_of_attempts", Value = calls[phone].ToString() });
            }
            if (type == "confirm_ft_recall" && method == "call_yourself_cns_method")
            {
                Send(phone, way: "dictated");
                return Answered("use_сall_yourself_method");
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

    private static IResult Answered(string flag, params object[] vars) =>
        Results.Json(new { ValidateResult = true, Vars = vars.Prepend(new { Name = flag, Value = "1" }) });

    private static IResult Refused(string message, params object[] vars) =>
        Results.Json(new { ValidateResult = false, ValidateMessage = message, Vars = vars });
}
