/*
 * Lays out a green checkbox next to a text or content label inside one container. It has no toggle
 * logic of its own: the checked state, its change callback and the disabled flag are passed
 * straight to the inner GreenCheckbox, so changes reach this component's parent directly.
 */
using Galdelin.Kiosk.App.BlazorApp.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Inputs.Checkbox
{
    public class CheckBox : CheckBoxBase
    {
        [Parameter]
        public RenderFragment ChildContent { get; set; }

        [Parameter]
        public string Text { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", CssHelper.Combine("checkbox-box-container", CssClass));
            builder.AddAttribute(2, "b-1pmljl6smp");

            builder.OpenComponent<GreenCheckbox>(3);
            builder.AddComponentParameter(4, "IsChecked", IsChecked);
            builder.AddComponentParameter(5, "IsCheckedChanged", IsCheckedChanged);
            builder.AddComponentParameter(6, "Disabled", Disabled);
            // InnerCssClass is appended to the inner checkbox's fixed classes, while CssClass
            // styles only the outer container.
            builder.AddComponentParameter(7, "CssClass", CssHelper.Combine("checkbox-communal medium-size normal-checkbox", InnerCssClass));
            builder.CloseComponent();

            // Text takes precedence here as well. ChildContent is rendered only when Text is null
            // or empty.
            if (!string.IsNullOrEmpty(Text))
            {
                builder.OpenElement(8, "div");
                builder.AddAttribute(9, "class", "checkbox-box-data");
                builder.AddAttribute(10, "b-1pmljl6smp");
                builder.OpenElement(11, "span");
                builder.AddAttribute(12, "b-1pmljl6smp");
                builder.AddContent(13, Text);
                builder.CloseElement();
                builder.CloseElement();
            }
            else if (ChildContent != null)
            {
                builder.OpenElement(14, "div");
                builder.AddAttribute(15, "class", "checkbox-box-content");
                builder.AddAttribute(16, "b-1pmljl6smp");
                builder.AddContent(17, ChildContent);
                builder.CloseElement();
            }

            builder.CloseElement();
        }
    }
}
