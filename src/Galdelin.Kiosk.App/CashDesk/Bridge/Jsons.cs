/*
 * Carries the JSON dialect from bytes to answer. MessageSplitter cuts a byte stream into
 * 0x00-delimited lines, and JsonProtocol.HandleAsync takes one line at a time.
 * JsonMessages.TryParseRequest turns that line into a RequestMessage, DispatchAsync calls the
 * cashdesk service for the named method, and JsonMessages.Encode writes the ResponseMessage with
 * the delimiter appended. Every parse, validation or service failure becomes an encoded response
 * rather than an exception, except cancellation, which propagates. JsonProtocol's calls share
 * state: each call compares its line against, then replaces, the request and answer left by the
 * call before.
 */
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.Extensions.Logging;

namespace CashDesk.Bridge;

/// <summary>
/// One request as it travels: the method, the correlation id and an optional
/// parameters object.
/// </summary>
public sealed record RequestMessage(string Method, string RequestId, JsonObject? Params);

/// <summary>
/// One response as it travels: the method and correlation id of the request it
/// answers, the four-digit responseCode and an optional result object.
/// </summary>
public sealed record ResponseMessage(
    string Method, string RequestId, string ResponseCode, string ResponseDescription, JsonObject? Params)
{
    /// <summary>True when the cashdesk honoured the request: its responseCode
    /// is 0000, the only code that marks a success.</summary>
    public bool IsSuccess => ResponseCode == "0000";
}

/// <summary>
/// Builds and reads the messages of the JSON dialect: UTF-8, in a fixed field
/// order, followed by the 0x00 line delimiter.
/// </summary>
public static class JsonMessages
{
    /// <summary>The line delimiter appended by Encode and expected by
    /// <see cref="MessageSplitter"/>.</summary>
    public const byte Delimiter = 0x00;

    // Non-ASCII text is written as it is rather than as \u escapes.
    private static readonly JsonWriterOptions WriterOptions = new()
    {
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
    };

    // Strict JSON only, with shallow nesting.
    private static readonly JsonDocumentOptions ReaderOptions = new()
    {
        AllowTrailingCommas = false,
        CommentHandling = JsonCommentHandling.Disallow,
        MaxDepth = 8
    };

    /// <summary>Serializes a request; it is read back with
    /// <see cref="TryParseRequest"/>.</summary>
    public static byte[] Encode(RequestMessage request)
    {
        // Keys are added in this order, so the written JSON always starts with method then
        // requestId, and params comes last when present.
        var json = new JsonObject
        {
            ["method"] = request.Method,
            ["requestId"] = request.RequestId
        };
        // DeepClone is needed because a JsonNode can have only one parent: params taken from a
        // parsed message still belongs to that message, and attaching it directly would throw.
        if (request.Params != null)
            json["params"] = request.Params.DeepClone();
        return ToBytes(json);
    }

    /// <summary>Serializes a response — what the bridge sends back to the
    /// cashdesk; it is read back with <see cref="TryParseResponse"/>.</summary>
    public static byte[] Encode(ResponseMessage response)
    {
        var json = new JsonObject
        {
            ["method"] = response.Method,
            ["requestId"] = response.RequestId,
            ["responseCode"] = response.ResponseCode,
            ["responseDescription"] = response.ResponseDescription
        };
        // Cloned for the same single-parent reason as in the request encoder, and the caller's
        // params object is not modified.
        if (response.Params != null)
            json["params"] = response.Params.DeepClone();
        return ToBytes(json);
    }

    /// <summary>
    /// Reads a cashdesk request. Returns false, with the reason in
    /// <paramref name="error"/>, when the bytes are not a UTF-8 JSON object
    /// with a UUID requestId and a method, so the bridge can answer 1000
    /// rather than crash. When the correlation id could be read as a string,
    /// it is handed back in <paramref name="requestId"/> for that answer, even
    /// if it is not a UUID; otherwise it is null.
    /// </summary>
    public static bool TryParseRequest(
        ReadOnlySpan<byte> json, out RequestMessage? request, out string? requestId, out string? error)
    {
        // Cleared first so every false return leaves request null, and requestId null unless the
        // id text could be read.
        request = null;
        requestId = null;
        if (!TryParseObject(json, out var obj, out error))
            return false;

        // A non-UUID id comes back with an error but still fills requestId, so the caller can echo
        // it in the 1000 answer.
        requestId = ReadRequestId(obj, out var idError);
        if (idError != null)
        {
            error = idError;
            return false;
        }
        // obj is non-null here since TryParseObject succeeded; a missing method, a non-string such
        // as 5, or an empty string all fail.
        if (obj!["method"] is not JsonValue methodNode
            || !methodNode.TryGetValue<string>(out var method) || string.IsNullOrEmpty(method))
        {
            error = "method is missing or is not a string";
            return false;
        }
        // A missing or null params is accepted as none; an array or scalar fails the request.
        if (!TryReadParams(obj, out var parameters, out error)) return false;

        // requestId is non-null here, because ReadRequestId returns null only together with an
        // error.
        request = new RequestMessage(method, requestId!, parameters);
        return true;
    }

    /// <summary>Reads a cashdesk response — the same object shape TryParseRequest
    /// accepts plus responseCode and responseDescription. Returns false, with
    /// the reason, when the bytes are not such a JSON object or the
    /// responseCode is not valid.</summary>
    public static bool TryParseResponse(
        ReadOnlySpan<byte> json, out ResponseMessage? response, out string? error)
    {
        response = null;
        if (!TryParseObject(json, out var obj, out error))
            return false;

        // ReadString yields null both for an absent key and for a non-string value, so a numeric
        // requestId fails like a missing one.
        var method = ReadString(obj!, "method");
        var requestId = ReadString(obj!, "requestId");
        var responseCode = ReadString(obj!, "responseCode");
        if (method == null || requestId == null || responseCode == null)
        {
            error = "method, requestId or responseCode is missing";
            return false;
        }
        // Checked before params, so a bad code is reported even when params is also malformed.
        if (!ResponseCodes.IsValid(responseCode))
        {
            error = $"responseCode '{responseCode}' is not four digits";
            return false;
        }
        if (!TryReadParams(obj!, out var parameters, out error)) return false;

        // Only responseDescription is optional; a missing or non-string one becomes empty text.
        var description = ReadString(obj!, "responseDescription") ?? string.Empty;
        response = new ResponseMessage(method, requestId, responseCode, description, parameters);
        return true;
    }

    private static string? ReadRequestId(JsonObject? obj, out string? error)
    {
        error = null;
        var requestId = ReadString(obj, "requestId");
        if (requestId == null)
        {
            error = "requestId is missing or is not a string";
            return null;
        }
        // Guid.TryParse accepts the usual UUID layouts, with or without hyphens or braces, and the
        // original text is what gets echoed.
        if (!Guid.TryParse(requestId, out _))
        {
            error = "requestId is not a UUID";
            return requestId; // keep the cashdesk's text for the answer
        }
        return requestId;
    }

    private static bool TryParseObject(
        ReadOnlySpan<byte> json, out JsonObject? obj, out string? error)
    {
        obj = null;
        error = null;
        try
        {
            // Input that is the literal null gives no node, and arrays or scalars give non-object
            // nodes, so all fall into the not-an-object error; empty input, nesting deeper than 8,
            // comments or trailing commas throw JsonException instead.
            if (JsonNode.Parse(json, documentOptions: ReaderOptions) is JsonObject parsed)
                obj = parsed;
            else
                error = "the message is not a JSON object";
        }
        catch (JsonException ex)
        {
            error = "invalid JSON: " + ex.Message;
        }
        catch (ArgumentException ex) // invalid UTF-8
        {
            error = "invalid UTF-8: " + ex.Message;
        }
        // obj is set only on the successful branch, so whether it is null is the result.
        return obj != null;
    }

    private static bool TryReadParams(JsonObject obj, out JsonObject? parameters, out string? error)
    {
        parameters = null;
        error = null;
        // An explicit "params": null is treated the same as an absent params.
        if (!obj.TryGetPropertyValue("params", out var p) || p == null)
            return true;
        if (p is not JsonObject po)
        {
            error = "params is not an object";
            return false;
        }
        parameters = po;
        return true;
    }

    private static string? ReadString(JsonObject? obj, string name) =>
        obj != null && obj.TryGetPropertyValue(name, out var node)
        && node is JsonValue value && value.TryGetValue<string>(out var s)
            ? s
            : null;

    private static byte[] ToBytes(JsonObject json)
    {
        using var stream = new MemoryStream();
        // The writer is disposed, which flushes it, before the delimiter is written; otherwise the
        // 0x00 byte could land ahead of JSON still buffered in the writer.
        using (var writer = new Utf8JsonWriter(stream, WriterOptions))
            json.WriteTo(writer);
        stream.WriteByte(Delimiter);
        return stream.ToArray();
    }
}

/// <summary>
/// Dispatch for the JSON dialect: the five methods, answered by the cashdesk
/// service, with the responseCode that fits.
/// </summary>
internal sealed class JsonProtocol
{
    private readonly ICashDeskService _service;
    private readonly ILogger _logger;

    // Echoed back to a cashdesk that retransmits a request whose answer it
    // missed: the methods are not idempotent, so a delivery repeated byte for
    // byte replays the answer instead of acting twice.
    private byte[]? _lastRequest;
    private byte[]? _lastResponse;

    public JsonProtocol(ICashDeskService service, ILogger logger)
    {
        _service = service;
        _logger = logger;
    }

    /// <summary>
    /// One request in, one encoded response out — the shape the listener
    /// is bound to.
    /// </summary>
    public async Task<byte[]> HandleAsync(byte[] message, CancellationToken ct)
    {
        // The cached pair exists only after one completed call, and the match is byte for byte, so
        // the same request with different spacing or a new requestId is executed again.
        if (_lastRequest is { } prior && _lastResponse is { } last
            && message.AsSpan().SequenceEqual(prior))
        {
            _logger.LogInformation("Retransmission of the previous request, cached response sent");
            return last;
        }

        // If ExecuteAsync throws, as it does on cancellation, the assignments below are skipped
        // and the previous pair stays cached.
        var response = await ExecuteAsync(message, ct);
        // Every answered request is cached, refusals and 1000 answers included, and only the
        // latest pair is kept: for the sequence A, B, A, the second A is executed again.
        _lastRequest = message;
        _lastResponse = response;
        return response;
    }

    /// <summary>
    /// The bytes for a message the listener refuses without dispatching it.
    /// The answer carries an empty method and request id, the 1000 response
    /// code and the reason as description.
    /// </summary>
    public static byte[] Reject(string reason) =>
        JsonMessages.Encode(new ResponseMessage(
            string.Empty, string.Empty, "1000", reason, null));

    private async Task<byte[]> ExecuteAsync(byte[] message, CancellationToken ct)
    {
        // On a parse failure the answer has an empty method and whatever requestId text could be
        // read, so a requestId "abc" is echoed while a numeric one gives an empty id.
        if (!JsonMessages.TryParseRequest(message, out var request, out var requestId, out var error))
        {
            _logger.LogWarning("Bad request: {Error}", error);
            return JsonMessages.Encode(new ResponseMessage(
                string.Empty, requestId ?? string.Empty, "1000",
                "Bad request: " + error, null));
        }
        try
        {
            // Encode sits inside the try, so a failure while encoding also ends in a 1000 answer.
            return JsonMessages.Encode(await DispatchAsync(request!, ct));
        }
        catch (OperationCanceledException)
        {
            // Must come before the general catch below, which would otherwise turn cancellation
            // into a 1000 answer.
            throw; // shutdown, not a fault
        }
        catch (CashDeskServiceException ex)
        {
            _logger.LogInformation(
                "{Method} refused with {Code}: {Message}", request!.Method, ex.Code, ex.Message);
            // The service's own code and message go to the cashdesk, with the same blank result
            // fields Fail builds.
            return Respond(request, ex.Code, ex.Message);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "{Method} failed", request!.Method);
            // The exception detail reaches only the log; the cashdesk sees the generic 1000
            // description.
            return Respond(request!, "1000", ResponseCodes.Describe("1000"));
        }
    }

    private async Task<ResponseMessage> DispatchAsync(RequestMessage request, CancellationToken ct)
    {
        // p may be null; Str and TryGuid then report every parameter as missing.
        var p = request.Params;
        switch (request.Method)
        {
            case "GetStatus":
            {
                // GetStatus is the only method whose code and description come from the service
                // result instead of the fixed 0000.
                var status = await _service.GetStatusAsync(ct);
                return Ok(request, status.ResponseCode, status.Description, new JsonObject
                {
                    ["terminalState"] = WireNames.ToWire(status.State),
                    ["cashBalance"] = Amounts.Format(status.CashBalance)
                });
            }
            case "StarveldeNix":
            {
                // Checked in order, so a bad transactionId answers 1000 before amount is looked
                // at.
                if (!TryGuid(p, "transactionId", out var transactionId, out var e1))
                    return Bad(request, e1!);
                // The amount must be a JSON string: a JSON number such as 156.5 is refused with
                // 1006, as are "0" and "0.00".
                if (!Amounts.TryParse(Str(p, "amount"), out var amount) || amount <= 0m)
                    return Fail(request, "1006",
                        "amount is missing or is not a positive amount like 156.50");
                // The service is called only after both checks pass, and the answer echoes the id
                // in D form rather than as sent.
                await _service.StarveldeNixAsync(transactionId, amount, ct);
                return Ok(request, new JsonObject { ["transactionId"] = Id(transactionId) });
            }
            case "GeveldeNixStatus":
            {
                if (!TryGuid(p, "transactionId", out var transactionId, out var error))
                    return Bad(request, error!);
                var status = await _service.GeveldeNixStatusAsync(transactionId, ct);
                // Amounts are formatted to two decimals, so an accepted 100 goes out as "100.00".
                return Ok(request, new JsonObject
                {
                    ["transactionId"] = Id(transactionId),
                    ["paymentState"] = WireNames.ToWire(status.State),
                    ["requestedAmount"] = Amounts.Format(status.RequestedAmount),
                    ["acceptedAmount"] = Amounts.Format(status.AcceptedAmount),
                    ["overpayment"] = Amounts.Format(status.Overpayment)
                });
            }
            case "CashWithdrawal":
            {
                if (!TryGuid(p, "operationId", out var operationId, out var error))
                    return Bad(request, error!);
                var withdrawal = await _service.CashWithdrawalAsync(operationId, ct);
                return Ok(request, new JsonObject
                {
                    ["operationId"] = Id(operationId),
                    ["withdrawnAmount"] = Amounts.Format(withdrawal.WithdrawnAmount),
                    ["remainingBalance"] = Amounts.Format(withdrawal.RemainingBalance)
                });
            }
            case "GetCashBalance":
            {
                var balance = await _service.GetCashBalanceAsync(ct);
                // The success code is repeated inside the parameters.
                return Ok(request, new JsonObject
                {
                    ["responseCode"] = "0000",
                    ["cashBalance"] = Amounts.Format(balance.Amount)
                });
            }
            // An unknown method answers 1000 naming the method, and EmptyParams gives it no
            // params.
            default:
                return Bad(request, $"unknown method '{request.Method}'");
        }
    }

    /// <summary>
    /// The D form is lowercase hex with hyphens, whatever layout the request used, so an id sent in
    /// braces comes back without them.
    /// </summary>
    private static string Id(Guid id) => id.ToString("D");

    /// <summary>
    /// Same rule as JsonMessages.ReadString: null for a missing params object, a missing key or a
    /// non-string value.
    /// </summary>
    private static string? Str(JsonObject? p, string name) =>
        p != null && p.TryGetPropertyValue(name, out var node)
        && node is JsonValue value && value.TryGetValue<string>(out var s)
            ? s
            : null;

    /// <summary>
    /// The error text names the parameter path, as in "params.operationId is not a UUID", and Bad
    /// prefixes it with "Bad request: ".
    /// </summary>
    private static bool TryGuid(
        JsonObject? p, string name, out Guid id, out string? error)
    {
        id = default;
        error = null;
        var s = Str(p, name);
        if (s == null)
        {
            error = $"params.{name} is missing or is not a string";
            return false;
        }
        if (!Guid.TryParse(s, out id))
        {
            error = $"params.{name} is not a UUID";
            return false;
        }
        return true;
    }

    /// <summary>
    /// Success answers carry the fixed 0000 code and an empty description.
    /// </summary>
    private static ResponseMessage Ok(RequestMessage r, JsonObject parameters) =>
        new(r.Method, r.RequestId, "0000", string.Empty, parameters);

    /// <summary>
    /// Lets GetStatus pass the service's code and description through unchanged.
    /// </summary>
    private static ResponseMessage Ok(
        RequestMessage r, string code, string description, JsonObject parameters) =>
        new(r.Method, r.RequestId, code, description, parameters);

    /// <summary>
    /// The answer to a request that was refused: the given code, with the
    /// method's result fields blank.
    /// </summary>
    private static ResponseMessage Fail(RequestMessage r, string code, string description) =>
        new(r.Method, r.RequestId, code, description, EmptyParams(r));

    /// <summary>
    /// For GeveldeNixStatus the raw transactionId text is echoed when it was a string, even one
    /// that failed the UUID check.
    /// </summary>
    private static JsonObject? EmptyParams(RequestMessage r) => r.Method switch
    {
        "GetStatus" => new JsonObject { ["terminalState"] = string.Empty, ["cashBalance"] = string.Empty },
        "GeveldeNixStatus" => new JsonObject
        {
            ["transactionId"] = Str(r.Params, "transactionId") ?? string.Empty,
            ["paymentState"] = string.Empty, ["requestedAmount"] = string.Empty,
            ["acceptedAmount"] = string.Empty, ["overpayment"] = string.Empty
        },
        // All other methods answer a failure without parameters.
        _ => null,
    };

    /// <summary>
    /// Every request-shape problem found during dispatch maps to 1000.
    /// </summary>
    private static ResponseMessage Bad(RequestMessage r, string reason) =>
        Fail(r, "1000", "Bad request: " + reason);

    private static byte[] Respond(RequestMessage r, string code, string description) =>
        JsonMessages.Encode(Fail(r, code, description));
}

/// <summary>
/// The outcome of one line fed through a <see cref="MessageSplitter"/>.
/// </summary>
/// <param name="Message">The bytes of one complete line, when that is the
/// result; otherwise null.</param>
/// <param name="Overflow">True when a line grew past the splitter's size
/// bound: the line was dropped up to its next delimiter, with no value to
/// hand.</param>
public readonly record struct SplitResult(byte[]? Message, bool Overflow)
{
    /// <summary>A finished line, ready to be handed on.</summary>
    public static SplitResult Of(byte[] message) => new(message, false);

    /// <summary>A line that blew the size bound and was dropped — see
    /// <see cref="Overflow"/>.</summary>
    public static SplitResult TooLong() => new(null, true);
}

/// <summary>
/// Cuts a byte stream into the lines of the JSON dialect: the bytes between
/// the 0x00 delimiters. Empty lines are skipped, and a line longer than the
/// bound is dropped and reported as an overflow.
/// </summary>
public sealed class MessageSplitter
{
    /// <summary>
    /// Holds the current unfinished line and never grows past _maxBytes, since a byte is added only
    /// while the count is below it.
    /// </summary>
    private readonly List<byte> _buffer = new();
    private readonly int _maxBytes;
    /// <summary>
    /// Set when a line overflows and kept until that line's delimiter arrives, which may be in a
    /// later Feed call.
    /// </summary>
    private bool _skipping;

    /// <summary>
    /// Creates a splitter whose lines are bounded at
    /// <paramref name="maxMessageBytes"/> bytes, so a stream that never closes
    /// a line cannot grow without limit.
    /// </summary>
    public MessageSplitter(int maxMessageBytes = 4096)
    {
        // With 0, every non-empty line overflows on its first byte.
        _maxBytes = maxMessageBytes;
    }
    /// <summary>True while incoming bytes make up a line that has not yet been
    /// closed by a 0x00 delimiter.</summary>
    public bool HasPending => _buffer.Count > 0 || _skipping;

    /// <summary>Forgets any partial line — the cashdesk closed its connection
    /// in the middle of one, and those bytes must never glue onto a later
    /// request.</summary>
    public void Reset()
    {
        _buffer.Clear();
        _skipping = false;
    }

    /// <summary>Feeds one read of the port's bytes.</summary>
    /// <param name="chunk">The bytes the transport just read.</param>
    /// <param name="results">Every line that is closed — a usable message,
    /// or an overflow of the size bound — appended in arrival order: a read
    /// may close zero of them (the line continues in the next read) or
    /// several.</param>
    public void Feed(ReadOnlySpan<byte> chunk, List<SplitResult> results)
    {
        foreach (var b in chunk)
        {
            // Consecutive delimiters yield nothing, since the buffer is empty between them.
            if (b == JsonMessages.Delimiter)
            {
                // A line dropped on overflow ends at its delimiter without
                // handing any value.
                if (_skipping)
                    _skipping = false;
                else if (_buffer.Count > 0)
                    results.Add(SplitResult.Of([.. _buffer]));
                // Cleared on every delimiter, so bytes of one line never carry into the next.
                _buffer.Clear();
            }
            else if (!_skipping)
            {
                // With a bound of 4, "abcd" then 0x00 yields a 4-byte message, while "abcde" then
                // 0x00 reports one overflow when e arrives and nothing at the delimiter.
                if (_buffer.Count >= _maxBytes)
                {
                    _buffer.Clear();
                    // The rest of this line is skipped up to its delimiter.
                    _skipping = true;
                    // The overflow is reported once the bound is passed, before the delimiter is
                    // seen, so it can come from an earlier Feed call than the one that ends the
                    // line.
                    results.Add(SplitResult.TooLong());
                    continue;
                }
                _buffer.Add(b);
            }
        }
    }
}
