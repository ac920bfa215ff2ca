/*
 * Renders a plain service-menu button whose click goes to BaseButton's OnClick.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.ServiceMenu.Components
{
    /// <summary>
    /// Component representing a button.
    /// </summary>
    public class Button : BaseButton
    {
        /// <summary>
        /// Builds the markup of the button.
        /// </summary>
        /// <param name="builder">The render tree builder.</param>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "button");
            // Plain concatenation keeps the trailing space, so a null or empty CssClass gives
            // menu-button followed by a space.
            builder.AddAttribute(1, "class", "menu-button " + this.CssClass);
            builder.AddAttribute(2, "disabled", this.Disabled);
            builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, this.OnClick));

            // Non-empty Text wins, and ChildContent is rendered only when Text is null or empty.
            if (!string.IsNullOrEmpty(this.Text))
            {
                builder.AddContent(4, this.Text);
            }
            else
            {
                builder.AddContent(5, this.ChildContent);
            }

            builder.CloseElement();
        }
    }
}
