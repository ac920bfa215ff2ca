/*
 * Puts the router context's navigation requests into effect in this circuit's browser: it holds
 * the circuit's RouterListenerService, which follows them while the page lives.
 */
using Galdelin.Kiosk.App.BlazorApp.State.Implementations.Router;
using Microsoft.AspNetCore.Components;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Behaviors.Routers;

public class RouterListener : ComponentBase
{
    [Inject]
    private RouterListenerService Listener { get; set; } = null!;
}
