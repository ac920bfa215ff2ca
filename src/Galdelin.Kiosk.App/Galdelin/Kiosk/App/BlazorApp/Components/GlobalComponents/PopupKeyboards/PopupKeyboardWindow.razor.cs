/*
 * Hosts the keyboard popup currently held by PopupKeyboardService. It renders nothing while
 * Envelope is null. Otherwise it shows an overlay with the envelope's rendered content and a
 * footer clock. The overlay is wrapped in a cascading ComponentParams named "ComponentParams" with
 * NeedSyncContext set to true. Each OnChange from the service triggers a redraw.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Base.CascadingParameters;
using Galdelin.Kiosk.App.BlazorApp.State.Implementations.PopupKeyboards;
using Microsoft.AspNetCore.Components;
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components.Rendering;

namespace Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.PopupKeyboards;

public class PopupKeyboardWindow : BaseComponent
{
    [Inject]
    private PopupKeyboardService PopupKeyboardService { get; set; } = default!;

    protected override void OnInitialized()
    {
        PopupKeyboardService.OnChange += StateChanged;
    }

    private async Task StateChanged()
    {
        // The redraw is marshalled through InvokeOnUiAsync because OnChange may be raised outside
        // the renderer's context.
        await InvokeOnUiAsync(StateHasChangedSafe);
    }

    public override void Dispose()
    {
        // Unsubscribing before base disposal stops the service from calling back into a disposed
        // component.
        PopupKeyboardService.OnChange -= StateChanged;
        base.Dispose();
    }

    public override ValueTask DisposeAsync()
    {
        return base.DisposeAsync();
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        if (PopupKeyboardService.Envelope != null)
        {
            __builder.OpenComponent<CascadingValue<ComponentParams?>>(0);
            __builder.AddComponentParameter(1, "Value", Params);
            __builder.AddComponentParameter(2, "Name", "ComponentParams");
            __builder.AddComponentParameter(3, "ChildContent", (RenderFragment)((__builder2) => {
                __builder2.OpenElement(4, "div");
                __builder2.AddAttribute(5, "class", "overlay popup-container popup-container-background popup-container-blur");
                // Keying on the envelope makes Blazor rebuild the overlay when a different
                // envelope is set. Components and state from the previous popup are therefore not
                // reused.
                __builder2.SetKey(PopupKeyboardService.Envelope);
                __builder2.AddContent(6, PopupKeyboardService.Envelope.Render());
                __builder2.AddMarkupContent(7, "\n            ");
                __builder2.OpenComponent<Galdelin.Kiosk.App.BlazorApp.Components.Primitives.FooterClock>(8);
                __builder2.AddComponentParameter(9, "CssClass", "foter-clock-popup");
                __builder2.CloseComponent();
                __builder2.CloseElement();
            }));
            __builder.CloseComponent();
        }
    }
    /// <summary>
    /// The same instance is cascaded on every render, so descendants see an unchanged value.
    /// </summary>
    private ComponentParams Params = new ComponentParams() { NeedSyncContext = true };
}
