/*
 * Maps the terminal and payment states to and from their lowercase wire words, and defines the
 * immutable result records the service hands back and the exception that carries a response code
 * to the handler. For every named enum member, ToWire and TryParse are inverses. TryParse only
 * accepts the exact word. CashDeskServiceException checks its code against ResponseCodes, so it
 * only exists with a code of four ASCII digits.
 */
using System;

namespace CashDesk.Bridge;

/// <summary>Wire names of the protocol enums.</summary>
public static class WireNames
{
    /// <summary>
    /// Any value outside the four named members, such as a cast integer, throws rather than putting
    /// an unknown word on the wire.
    /// </summary>
    public static string ToWire(this TerminalState state)
        => state switch
        {
            TerminalState.Ready => "ready",
            TerminalState.Busy => "busy",
            TerminalState.Error => "error",
            TerminalState.Maintenance => "maintenance",
            _ => throw new ArgumentOutOfRangeException(nameof(state)),
        };

    public static bool TryParse(string? text, out TerminalState state)
    {
        // Matching is exact and case-sensitive, so "Ready" or " ready" returns false.
        switch (text)
        {
            case "ready": state = TerminalState.Ready; return true;
            case "busy": state = TerminalState.Busy; return true;
            case "error": state = TerminalState.Error; return true;
            case "maintenance": state = TerminalState.Maintenance; return true;
            // On a miss the out value is Ready, the first member, so only the return value tells a
            // real "ready" from a failed parse.
            default: state = TerminalState.Ready; return false;
        }
    }

    /// <summary>
    /// Multi-word states use snake case on the wire, so InProgress becomes "in_progress".
    /// </summary>
    public static string ToWire(this PaymentState state)
        => state switch
        {
            PaymentState.InProgress => "in_progress",
            PaymentState.Completed => "completed",
            PaymentState.Cancelled => "cancelled",
            PaymentState.Error => "error",
            _ => throw new ArgumentOutOfRangeException(nameof(state)),
        };

    public static bool TryParse(string? text, out PaymentState state)
    {
        switch (text)
        {
            case "in_progress": state = PaymentState.InProgress; return true;
            case "completed": state = PaymentState.Completed; return true;
            case "cancelled": state = PaymentState.Cancelled; return true;
            case "error": state = PaymentState.Error; return true;
            // A miss yields InProgress with false, which looks like a real in_progress unless the
            // return value is checked.
            default: state = PaymentState.InProgress; return false;
        }
    }
}

/// <summary>Result of <c>GetStatus</c>.</summary>
/// <remarks>
/// Model records are immutable and value-equal.
/// </remarks>
public sealed record TerminalStatus(
    TerminalState State,
    decimal CashBalance,
    string ResponseCode = ResponseCodes.Success,
    string Description = "");

/// <summary>Result of <c>GeveldeNixStatus</c>, see <see cref="ICashDeskService.GeveldeNixStatusAsync"/>.</summary>
public sealed record PaymentStatus(
    PaymentState State,
    decimal RequestedAmount,
    decimal AcceptedAmount,
    decimal Overpayment);

/// <summary>Result of <c>CashWithdrawal</c>, see <see cref="ICashDeskService.CashWithdrawalAsync"/>.</summary>
public sealed record WithdrawalResult(decimal WithdrawnAmount, decimal RemainingBalance);

/// <summary>Result of <c>GetCashBalance</c>, see <see cref="ICashDeskService.GetCashBalanceAsync"/>.</summary>
public sealed record CashBalance(decimal Amount);

/// <summary>Handler-visible failure carrying a response code.</summary>
public class CashDeskServiceException : Exception
{
    /// <summary>
    /// With no message, the base message is the code's description, so "1004" gives "safe is full".
    /// The lookup runs before the code is checked, and a valid but unregistered code gives
    /// "unknown".
    /// </summary>
    public CashDeskServiceException(string code, string? message = null, Exception? inner = null)
        : base(message ?? ResponseCodes.Describe(code), inner)
    {
        // A code such as "12" or "12a4" makes the constructor throw ArgumentException instead of
        // producing this exception.
        if (!ResponseCodes.IsValid(code))
        {
            throw new ArgumentException("A response code is four digits.", nameof(code));
        }

        Code = code;
    }

    public string Code { get; }
}
