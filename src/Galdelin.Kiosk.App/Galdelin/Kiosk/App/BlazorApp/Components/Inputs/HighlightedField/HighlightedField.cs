/*
 * Wraps child content in a frame div whose classes mark it active when IsActive is set. It also
 * adds an arrow element only when the field is both active and ShowArrow is requested.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

using CssHelper = Galdelin.Kiosk.App.BlazorApp.Helpers.CssHelper;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Inputs.HighlightedField
{
    public class HighlightedField : ComponentBase
    {
        [Parameter]
        public RenderFragment ChildContent { get; set; }

        [Parameter]
        public bool IsActive { get; set; }

        [Parameter]
        public bool ShowArrow { get; set; }

        [Parameter]
        public string CssClass { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            // The class list is built from the fixed base class, the active class only when
            // IsActive is true, and any caller-supplied CssClass.
            __builder.AddAttribute(1, "class", CssHelper.Combine
                                     (
                                        "highlighted-field",
                                        CssHelper.IfTrue(IsActive, "highlighted-field-active"),
                                        CssClass
                                     ));
            __builder.AddAttribute(2, "b-js5mnne12x");
            __builder.AddContent(3, ChildContent);
            // The arrow needs both flags, so an inactive field never shows it even with ShowArrow
            // set.
            if (ShowArrow && IsActive)
            {
                __builder.AddMarkupContent(4, "<div class=\"highlighted-field-arrow\" b-js5mnne12x></div>");
            }
            __builder.CloseElement();
        }
    }
}
