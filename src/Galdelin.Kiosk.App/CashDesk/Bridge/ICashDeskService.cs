using System;
using System.Threading;
using System.Threading.Tasks;

namespace CashDesk.Bridge;

/// <summary>Terminal state the cash desk reads with <c>GetStatus</c>, see <see cref="TerminalStatus"/>.</summary>
public enum TerminalState
{
    /// <summary>Idle and healthy.</summary>
    Ready,

    /// <summary>A payment is in progress.</summary>
    Busy,

    /// <summary>A fault.</summary>
    Error,

    /// <summary>Under maintenance.</summary>
    Maintenance,
}

/// <summary>State of a payment, see <see cref="PaymentStatus"/>.</summary>
public enum PaymentState
{
    /// <summary>Still taking money.</summary>
    InProgress,

    /// <summary>Met the requested amount.</summary>
    Completed,

    /// <summary>Cancelled.</summary>
    Cancelled,

    /// <summary>Failed.</summary>
    Error,
}

/// <summary>
/// What this module offers the cash desk — the five protocol commands,
/// but as a library instead of a wire.
/// </summary>
/// <remarks>
/// <para>
/// Implementations report failures with <see cref="CashDeskServiceException"/> and a response code.
/// Codes beyond the protocol's own are registered through <see cref="ResponseCodes.Register"/>;
/// <see cref="ResponseCodes.Describe"/> says unknown on one that was never registered.
/// </para>
/// </remarks>
public interface ICashDeskService
{
    /// <summary>Reports the terminal state and its cash balance.</summary>
    Task<TerminalStatus> GetStatusAsync(CancellationToken ct = default);

    /// <summary>Starts accepting money for a payment.</summary>
    Task StarveldeNixAsync(Guid transactionId, decimal amount, CancellationToken ct = default);

    /// <summary>Reports where a payment stands, see <see cref="PaymentStatus"/>.</summary>
    Task<PaymentStatus> GeveldeNixStatusAsync(Guid transactionId, CancellationToken ct = default);

    /// <summary>Pays out for an operation, see <see cref="WithdrawalResult"/>.</summary>
    Task<WithdrawalResult> CashWithdrawalAsync(Guid operationId, CancellationToken ct = default);

    /// <summary>Reports the money the terminal holds, see <see cref="CashBalance"/>.</summary>
    Task<CashBalance> GetCashBalanceAsync(CancellationToken ct = default);
}
