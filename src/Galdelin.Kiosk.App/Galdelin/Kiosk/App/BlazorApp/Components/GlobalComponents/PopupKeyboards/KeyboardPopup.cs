/*
 * Renders an inline popup overlay by applying Template to Model. Nothing is rendered while Model
 * is null. ComponentParams is cascaded under the name "ComponentParams" with NeedSyncContext set
 * to false.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Base.CascadingParameters;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.PopupKeyboards;

public class KeyboardPopup<TModel> : ComponentBase
{

    ComponentParams ComponentParams = new ComponentParams() { NeedSyncContext = false };

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        if (Model != null)
        {
            __builder.OpenComponent<CascadingValue<ComponentParams?>>(0);
            __builder.AddComponentParameter(1, "Value", ComponentParams);
            __builder.AddComponentParameter(2, "Name", "ComponentParams");
            __builder.AddComponentParameter(3, "ChildContent", (RenderFragment)((__builder2) => {
                __builder2.OpenElement(4, "div");
                __builder2.AddAttribute(5, "class", "overlay popup-container popup-container-background popup-container-blur");
                // Template is invoked whenever Model is non-null, so it must be supplied together
                // with Model.
                __builder2.AddContent(6, Template(Model));
                __builder2.CloseElement();
            }));
            __builder.CloseComponent();
        }
    }

    [Parameter]
    public TModel Model { get; set; } = default!;

    [Parameter]
    public RenderFragment<TModel> Template { get; set; } = default!;
}
