/*
 * Renders the top-group army-support button in one of two layouts, chosen by IsSlim, which is
 * inherited from TransformableButton. The slim layout adds the small class and shows a single
 * translated label. The full layout draws a separator line and a label whose default text breaks
 * into two lines. Both layouts share the logo element, the disabled state and the click handler.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.App.BlazorApp.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Buttons
{
    public class ArmyAssistanceButton : TransformableButton
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "class", CssHelper.Combine("btn-top-group-button army-assistance-btn-img", CssHelper.IfTrue(IsSlim, "small", null)));
            builder.AddAttribute(2, "disabled", Disabled);
            builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClick));
            builder.AddMarkupContent(4, "<div class=\"logo-img\"></div>");

            if (IsSlim)
            {
                builder.OpenElement(5, "div");
                builder.AddAttribute(6, "class", "text-lbl");
                builder.OpenComponent<Translate>(7);
                // The two layouts use different translation ids, 3161 here and 3160 in the full
                // layout, so each can carry its own wording.
                builder.AddComponentParameter(8, "Uid", 3161);
                builder.AddComponentParameter(9, "DefaultValue", "ПІДТРИМКА АРМІЇ");
                builder.AddComponentParameter(10, "UseMarkupString", true);
                builder.CloseComponent();
                builder.CloseElement();
            }
            else
            {
                builder.AddMarkupContent(11, "<div class=\"separator-line\"></div>\n        ");
                builder.OpenElement(12, "div");
                builder.AddAttribute(13, "class", "text-lbl");
                builder.OpenComponent<Translate>(14);
                builder.AddComponentParameter(15, "Uid", 3160);
                // The default text uses the HTML entity &#x0a; as its line break and is passed
                // with UseMarkupString set.
                builder.AddComponentParameter(16, "DefaultValue", "ПІДТРИМКА&#x0a;АРМІЇ");
                builder.AddComponentParameter(17, "UseMarkupString", true);
                builder.CloseComponent();
                builder.CloseElement();
            }

            builder.CloseElement();
        }
    }
}
