/*
 * Renders the basket-of-payments top-group button in a slim or full layout, chosen by its own
 * IsSlim parameter. The logo, click handler and disabled state are the same in both layouts.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.App.BlazorApp.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Buttons
{
    public class BatchCodeEnterButton : BaseButton
    {
        [Parameter] public bool IsSlim { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "class", CssHelper.Combine("btn-top-group-button batch-code", CssHelper.IfTrue(IsSlim, "small", null)));
            builder.AddAttribute(2, "disabled", Disabled);
            builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClick));
            builder.AddMarkupContent(4, "<div class=\"logo-img\"></div>");

            if (IsSlim)
            {
                // In the slim layout the translated label sits directly in the button, without the
                // text-lbl wrapper used by the full layout.
                builder.OpenComponent<Translate>(5);
                builder.AddComponentParameter(6, "Uid", 2606);
                // In a regular C# string, \\n is a backslash followed by n, not a newline
                // character. The same default text is used in both layouts, under ids 2606 and
                // 2604.
                builder.AddComponentParameter(7, "DefaultValue", "КОШИК\\nПЛАТЕЖІВ");
                builder.CloseComponent();
            }
            else
            {
                builder.AddMarkupContent(8, "<div class=\"separator-line\"></div>\n        ");
                builder.OpenElement(9, "div");
                builder.AddAttribute(10, "class", "text-lbl");
                builder.OpenComponent<Translate>(11);
                builder.AddComponentParameter(12, "Uid", 2604);
                builder.AddComponentParameter(13, "DefaultValue", "КОШИК\\nПЛАТЕЖІВ");
                builder.CloseComponent();
                builder.CloseElement();
            }

            builder.CloseElement();
        }
    }
}
