/*
 * Renders a single popup from a template and a model, inside an overlay container under a cascaded
 * ComponentParams with NeedSyncContext off; when Model is null it renders nothing.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Base.CascadingParameters;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.MessageBoxes.PopupComponent;

public class Popup<TModel> : ComponentBase
{
    [Parameter] public TModel Model { get; set; }
    [Parameter] public RenderFragment<TModel> Template { get; set; }

    private ComponentParams ComponentParams = new ComponentParams { NeedSyncContext = false };

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (Model != null)
        {
            builder.OpenComponent<CascadingValue<ComponentParams>>(0);
            builder.AddComponentParameter(1, "Value", ComponentParams);
            builder.AddComponentParameter(2, "Name", "ComponentParams");
            builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(4, "div");
                content.AddAttribute(5, "class", "overlay popup-container popup-container-background popup-container-blur");
                // The template receives Model on each render, so a new Model parameter redraws the
                // content.
                content.AddContent(6, Template(Model));
                content.CloseElement();
            }));
            builder.CloseComponent();
        }
    }
}
