/*
 * Wraps the routed page body in a full-size div and cascades the layout's ComponentParams to every
 * descendant under the name "ComponentParams". This is the plainest of the layouts: it has no
 * header, footer, clock or section outlets, so content a page sends to a section id has nowhere to
 * appear here.
 */
using Galdelin.Kiosk.Data.Model;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Configuration;

using Galdelin.Kiosk.App.BlazorApp.Components.Layout.Base;


namespace Galdelin.Kiosk.App.BlazorApp.Components.Layout;

public class BaseLayout : BaseLayoutComponent
{
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        #region CascadingValue

        var __value = ComponentParams;

        __builder.OpenComponent<CascadingValue<Components.Base.CascadingParameters.ComponentParams>>(0);
        // The value comes from BaseLayoutComponent. Because the cascade is named, a receiver must
        // ask for it by the name "ComponentParams"; a match by type alone does not get it.
        __builder.AddAttribute(1, nameof(CascadingValue<Components.Base.CascadingParameters.ComponentParams>.Value), (object?)__value);
        __builder.AddComponentParameter(2, nameof(CascadingValue<Components.Base.CascadingParameters.ComponentParams>.Name), "ComponentParams");
        __builder.AddAttribute(3, nameof(CascadingValue<Components.Base.CascadingParameters.ComponentParams>.ChildContent), (RenderFragment)((__builder3) => {
            __builder3.OpenElement(4, "div");
            __builder3.AddAttribute(5, "class", "w-100 h-100");
            // Body is the routed page, rendered inside the wrapper div so it fills the whole
            // layout.
            __builder3.AddContent(6, Body);
            __builder3.CloseElement();
        }));
        __builder.CloseComponent();
        #endregion CascadingValue
    }
}
