/*
 * Defines an asynchronous load and unload pair, each cancellable by token.
 */
namespace Interfaces;

public interface ILoader
{
    Task LoadAsync(CancellationToken token = default);

    Task UnloadAsync(CancellationToken token = default);
}
