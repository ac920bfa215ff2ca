using System;
using System.Threading;
using System.Threading.Tasks;

namespace CashDesk.Bridge;

/// <summary>
/// The connection between this module and the cash desk, opened with <see cref="OpenConnection"/> and
/// given up with <see cref="CloseConnection"/>.
/// </summary>
public interface ICashDeskBridge : IAsyncDisposable
{
    /// <summary>Opens the connection.</summary>
    Task OpenConnection(CancellationToken ct = default);

    /// <summary>Gives up the connection <see cref="OpenConnection"/> opened.</summary>
    Task CloseConnection();
}
