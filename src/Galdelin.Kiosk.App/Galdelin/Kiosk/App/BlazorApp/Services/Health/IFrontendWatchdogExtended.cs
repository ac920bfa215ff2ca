/*
 * Extends the frontend watchdog with per-window JS runtimes, registered and unregistered by a
 * string key.
 */
using Galdelin.Kiosk.Common.Interfaces.Health;
using Microsoft.JSInterop;

namespace Galdelin.Kiosk.App.BlazorApp.Services.Health;

public interface IFrontendWatchdogExtended : IFrontendWatchdog
{
    Task RegisterWindowAsync(string windowKey, IJSRuntime windowJsRuntime);
    Task UnregisterWindowAsync(string windowKey);
}
