/*
 * Async command contracts, one without input and one with, each taking an optional cancellation
 * token and returning a DomainCommandResult.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Galdelin.Kiosk.Processing.Domain.Features;

/// <summary>
/// Defines a command that can be executed asynchronously.
/// </summary>
public interface IDomainCommand<TResult>
{
    /// <summary>
    /// Executes the command.
    /// </summary>
    /// <returns>Task containing <see cref="DomainCommandResult{TResult}"/> which represents the procedure result.</returns>
    Task<DomainCommandResult<TResult>> ExecuteAsync(CancellationToken token = default);
}

/// <summary>
/// TParameter is contravariant, so a command that accepts a base type can be used wherever a more
/// derived parameter type is expected.
/// </summary>
public interface IDomainCommand<TResult, in TParameter>
{
    /// <summary>
    /// Executes the command.
    /// </summary>
    /// <returns>Task containing <see cref="DomainCommandResult{TResult}"/> which represents the procedure result.</returns>
    Task<DomainCommandResult<TResult>> ExecuteAsync(TParameter parameter, CancellationToken cancellationToken = default);
}
