/*
 * Renders a checkbox as a single toggle button whose checked class follows IsChecked. Its label is
 * either plain text or child content.
 */
using System.Threading.Tasks;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.Checkbox;
using Galdelin.Kiosk.App.Extensions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Inputs.Checkbox
{
    public class CheckBoxButton : CheckBoxBase
    {
        [Parameter]
        public RenderFragment ChildContent { get; set; }

        [Parameter]
        public string Text { get; set; }

        /// <summary>
        /// Does nothing while Disabled. Otherwise it flips the local value first and then reports
        /// it, so the button shows the new state even if the parent does not pass the value back.
        /// </summary>
        private async Task Toggle()
        {
            if (!Disabled)
            {
                IsChecked = !IsChecked;
                await this.IsCheckedChanged.SafeInvokeAsync(IsChecked);
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "type", "button");
            // The class string always contains the base class and CssClass. The checked class is
            // added only when IsChecked is true.
            builder.AddAttribute(2, "class", "checkbox-button " + (IsChecked ? "checked" : "") + " " + CssClass);
            builder.AddAttribute(3, "disabled", Disabled);
            builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Toggle));
            builder.AddAttribute(5, "b-q0mqzjzcug");

            // Text takes precedence over ChildContent: when both are set, only Text is shown, and
            // when neither is set the button is empty.
            if (!string.IsNullOrEmpty(Text))
            {
                builder.OpenElement(6, "span");
                builder.AddAttribute(7, "class", "checkbox-box-data");
                builder.AddAttribute(8, "b-q0mqzjzcug");
                builder.AddContent(9, Text);
                builder.CloseElement();
            }
            else if (ChildContent != null)
            {
                builder.OpenElement(10, "span");
                builder.AddAttribute(11, "class", "checkbox-box-content");
                builder.AddAttribute(12, "b-q0mqzjzcug");
                builder.AddContent(13, ChildContent);
                builder.CloseElement();
            }

            builder.CloseElement();
        }
    }
}
