/*
 * Hosts every popup in one place: it re-renders whenever PopupService reports a change, and draws
 * the current envelope followed by each overlay, each in its own blurred container with a footer
 * clock. All of them sit under a cascaded ComponentParams named "ComponentParams" with
 * NeedSyncContext turned off. Nothing is rendered when there is neither an envelope nor an
 * overlay.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Base.CascadingParameters;
using Galdelin.Kiosk.App.BlazorApp.Components.Primitives;
using Galdelin.Kiosk.App.BlazorApp.State.Implementations.Popup;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Linq;
using System.Threading.Tasks;

namespace Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.MessageBoxes.PopupComponent;

public class GlobalPopup : BaseComponent
{
    [Inject] private PopupService Popup { get; set; }

    private ComponentParams Params = new ComponentParams { NeedSyncContext = false };

    protected override void OnInitialized()
    {
        // Change notifications may come from outside the render thread, so StateChanged routes
        // StateHasChanged through InvokeOnUiAsync. Dispose removes this handler.
        Popup.OnChange += StateChanged;
    }

    private void StateChanged() => InvokeOnUiAsync(StateHasChanged);

    public override void Dispose()
    {
        Popup.OnChange -= StateChanged;
        base.Dispose();
    }

    public override ValueTask DisposeAsync()
    {
        return base.DisposeAsync();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (Popup.Envelope != null || Popup.Overlays.Any())
        {
            builder.OpenComponent<CascadingValue<ComponentParams>>(0);
            builder.AddComponentParameter(1, "Value", Params);
            builder.AddComponentParameter(2, "Name", "ComponentParams");
            builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(content =>
            {
                if (Popup.Envelope != null)
                {
                    content.OpenElement(4, "div");
                    content.AddAttribute(5, "class", "overlay popup-container popup-container-background popup-container-blur");
                    // Keying by the envelope object lets Blazor keep each popup's elements and
                    // component state matched to the same envelope when the list changes, instead
                    // of reusing them by position.
                    content.SetKey(Popup.Envelope);
                    content.AddContent(6, Popup.Envelope.Render());
                    content.AddMarkupContent(7, "\n                ");
                    content.OpenComponent<FooterClock>(8);
                    content.AddComponentParameter(9, "CssClass", "foter-clock-popup");
                    content.CloseComponent();
                    content.CloseElement();
                }

                // Overlays come after the envelope in the markup, in the order PopupService holds
                // them.
                foreach (var overlay in Popup.Overlays.Select((env, idx) => new { env, idx }))
                {
                    content.OpenElement(10, "div");
                    content.AddAttribute(11, "class", "overlay popup-container popup-container-background popup-container-blur");
                    content.SetKey(overlay.env);
                    content.AddContent(12, overlay.env.Render());
                    content.AddMarkupContent(13, "\n                ");
                    content.OpenComponent<FooterClock>(14);
                    content.AddComponentParameter(15, "CssClass", "foter-clock-popup");
                    content.CloseComponent();
                    content.CloseElement();
                }
            }));
            builder.CloseComponent();
        }
    }
}
