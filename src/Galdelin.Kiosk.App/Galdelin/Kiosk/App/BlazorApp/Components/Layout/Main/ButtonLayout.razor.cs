/*
 * Lays out pages without a header, placing the routed body straight into the main content area. It
 * still cascades its own ComponentParams, with NeedSyncContext set, under the name
 * ComponentParams. Components inside therefore receive a settings object just as they do under the
 * service layout.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Base;
using CascadingParameters = Galdelin.Kiosk.App.BlazorApp.Components.Base.CascadingParameters;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Layout.Main;

public partial class ButtonLayout : LayoutComponentBase
{
    private CascadingParameters.ComponentParams ComponentParams = new() { NeedSyncContext = true };

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<CascadingValue<CascadingParameters.ComponentParams>>(0);
        builder.AddComponentParameter(1, "Value", ComponentParams);
        builder.AddComponentParameter(2, "Name", "ComponentParams");
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(4, "div");
            content.AddAttribute(5, "class", "page layout-container");
            content.OpenElement(6, "main");
            content.AddAttribute(7, "class", "d-flex layout-content layout-content-services");
            content.AddContent(8, Body);
            content.CloseElement();
            content.CloseElement();
        }));
        builder.CloseComponent();
    }
}
