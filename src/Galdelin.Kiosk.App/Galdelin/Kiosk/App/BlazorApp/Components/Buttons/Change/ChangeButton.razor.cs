/*
 * Renders a native button with caller-supplied HeaderContent above a separator line and
 * ChildContent below it, using the top-service tile styles plus a change class.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Buttons.Change
{
    public class ChangeButton : BaseButton
    {
        [Parameter]
        public RenderFragment HeaderContent { get; set; }


        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "button");
            // Plain concatenation, so a null CssClass only leaves a trailing space. The click is
            // handled by OnClick from BaseButton.
            __builder.AddAttribute(1, "class", "btn-top-service change-btn truncate " + CssClass);
            __builder.AddAttribute(2, "disabled", Disabled);
            __builder.AddAttribute(3, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OnClick));
            __builder.AddAttribute(4, "b-ywlel6p7l7");
            __builder.AddContent(5, HeaderContent);
            __builder.AddMarkupContent(6, "\n    <div class=\"separator-line\" b-ywlel6p7l7></div>\n    ");
            __builder.AddContent(7, ChildContent);
            __builder.CloseElement();
        }
    }
}
