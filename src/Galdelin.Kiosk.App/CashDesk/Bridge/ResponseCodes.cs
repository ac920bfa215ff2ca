/*
 * Defines the protocol's four-digit response codes and a concurrent table from code to
 * description. Describe reads the table and Register extends it. The protocol owns 0000 through
 * 1007, and Register only accepts codes numerically above that, so extensions cannot change the
 * built-in wording. The table is keyed by the string itself, so a lookup needs the exact
 * four-character form; "0" does not find "0000".
 */
using System;
using System.Collections.Concurrent;
using System.Linq;

namespace CashDesk.Bridge;

/// <summary>Response codes of the protocol.</summary>
public static class ResponseCodes
{
    /// <summary>Success.</summary>
    public const string Success = "0000";
    /// <summary>
    /// Every code other than Success reports a failure or a cancellation.
    /// </summary>
    public const string GeneralError = "1000";

    /// <summary>Cancelled by the user.</summary>
    public const string CancelledByUser = "1001";
    public const string TerminalInternalError = "1002";
    public const string BillValidatorError = "1003";

    /// <summary>The safe is full.</summary>
    public const string SafeFull = "1004";

    /// <summary>No connection.</summary>
    public const string NoConnection = "1005";
    public const string InvalidAmount = "1006";

    /// <summary>Unknown transaction id.</summary>
    public const string UnknownTransactionId = "1007";

    /// <summary>The last code the protocol defines.</summary>
    /// <remarks>
    /// Everything above it belongs to the implementation.
    /// </remarks>
    private const int LastProtocolCode = 1007;

    /// <summary>Whether the code is four ASCII digits.</summary>
    public static bool IsValid(string? code)
        => code is { Length: 4 } && code.All(char.IsAsciiDigit);

    /// <summary>Gives an extension code a meaning for <see cref="Describe"/>.</summary>
    /// <param name="code">A four-digit code above the protocol's own codes.</param>
    /// <param name="description">Text describing the code.</param>
    /// <remarks>
    /// Re-registering a code already known replaces its text.
    /// </remarks>
    public static void Register(string code, string description)
    {
        if (!IsValid(code))
        {
            throw new ArgumentException("A response code is four digits.", nameof(code));
        }

        // The range check is numeric and only runs after IsValid passes, so "1008" is the lowest
        // code accepted and "0999" is refused as a protocol code.
        if (int.Parse(code) <= LastProtocolCode)
        {
            throw new ArgumentOutOfRangeException(
                nameof(code), $"Codes up to {LastProtocolCode:D4} belong to the protocol.");
        }

        // The text is null-checked before it is stored. The indexer overwrites, so registering
        // "2001" twice keeps the second text.
        Descriptions[code] = description ?? throw new ArgumentNullException(nameof(description));
    }

    /// <summary>The wording of a code, otherwise <c>unknown</c>.</summary>
    /// <remarks>
    /// Registered codes answer with what was registered for them.
    /// </remarks>
    public static string Describe(string? code)
        => code is not null && Descriptions.TryGetValue(code, out var text) ? text : "unknown";

    /// <summary>The wording of every known code.</summary>
    private static readonly ConcurrentDictionary<string, string> Descriptions = new()
    {
        [Success] = "success",
        [GeneralError] = "general error",
        [CancelledByUser] = "cancelled by the user",
        [TerminalInternalError] = "terminal internal error",
        [BillValidatorError] = "bill validator error",
        [SafeFull] = "safe is full",
        [NoConnection] = "no connection",
        [InvalidAmount] = "invalid amount",
        [UnknownTransactionId] = "unknown transactionId",
    };
}
