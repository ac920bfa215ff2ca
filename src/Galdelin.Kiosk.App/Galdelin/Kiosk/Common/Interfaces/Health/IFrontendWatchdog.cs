/*
 * Raises asynchronous events carrying a string, one when a frontend freeze is detected and one
 * when a freeze occurred. Handlers return Task.
 */
namespace Galdelin.Kiosk.Common.Interfaces.Health;

public interface IFrontendWatchdog
{
    event Func<string, Task>? OnFreezeDetected;

    event Func<string, Task>? OnFreezeOccurred;
}
