/*
 * Draws the cart badge: a container whose classes supply the cart image, with the PaymentCount
 * number rendered inside it. Any inherited CssClass is appended to the container classes.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Base;
using Microsoft.AspNetCore.Components.Rendering;
using Galdelin.Kiosk.App.BlazorApp.Helpers;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Primitives.PaymentCount
{
    public class PaymentCountDisplayer : BaseComponent
    {
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", global::Galdelin.Kiosk.App.BlazorApp.Helpers.CssHelper.Combine("cart-container base-logo-image cart-secondary-3-image", CssClass));
            __builder.AddAttribute(2, "b-ylgc9jdsns");
            __builder.OpenElement(3, "div");
            __builder.AddAttribute(4, "class", "count-number");
            __builder.AddAttribute(5, "b-ylgc9jdsns");
            __builder.OpenElement(6, "span");
            __builder.AddAttribute(7, "b-ylgc9jdsns");
            // The integer is written as text exactly as given. Zero and negative numbers are shown
            // too, and nothing here hides the badge.
            __builder.AddContent(8, PaymentCount);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
        }

        [Microsoft.AspNetCore.Components.Parameter]
        public int PaymentCount { get; set; }
    }
}
