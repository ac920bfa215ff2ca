/*
 * Immutable command outcome: a success flag with an optional result and message, all fixed at
 * construction.
 */
namespace Galdelin.Kiosk.Processing.Domain.Features;

public class DomainCommandResult<TResult>(bool success, TResult result = default, string message = null)
{
    public bool Success { get; } = success;
    public TResult Result { get; } = result;
    public string Message { get; } = message;
}
