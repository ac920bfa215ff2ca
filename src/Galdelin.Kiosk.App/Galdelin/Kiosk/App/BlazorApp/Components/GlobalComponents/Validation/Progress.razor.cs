/*
 * Renders a fixed progress bar made of an outer container and an inner bar, both carrying the
 * scoped CSS attribute.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Validation;

public class Progress : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, "<div class=\"progress\" b-0pksqlfnlr><div class=\"progress-bar\" b-0pksqlfnlr></div></div>");
    }
}
