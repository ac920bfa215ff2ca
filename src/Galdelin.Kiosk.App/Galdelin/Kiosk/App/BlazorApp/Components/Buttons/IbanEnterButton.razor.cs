/*
 * Renders the account-number entry button as a plain HTML button rather than through MainButton.
 * Only Disabled and the base OnClick handler reach it; Command is never passed on. IsSlim switches
 * between two layouts: a compact one with the "small" class and a single caption, and a full one
 * with a separator line and a caption under a different translation key.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.App.BlazorApp.Helpers;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Buttons;

public class IbanEnterButton : BaseButton
{
    [Parameter]
    public bool IsSlim { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "class", CssHelper.Combine("btn-top-group-button iban-enter-img", CssHelper.IfTrue(IsSlim, "small", null)));
        builder.AddAttribute(2, "disabled", Disabled);
        builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClick));
        builder.AddMarkupContent(4, "<div class=\"logo-img\"></div>");
        // The two layouts use separate sequence numbers, so when IsSlim flips, Blazor's diff
        // replaces the inner content instead of patching it in place.
        if (IsSlim)
        {
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "text-lbl");
            builder.OpenComponent<Translate>(7);
            builder.AddComponentParameter(8, "Uid", 2607);
            builder.AddComponentParameter(9, "DefaultValue", "ЗА № РАХУНКУ");
            builder.CloseComponent();
            builder.CloseElement();
        }
        else
        {
            builder.AddMarkupContent(10, "<div class=\"separator-line\"></div>\n        ");
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "text-lbl");
            builder.OpenComponent<Translate>(13);
            builder.AddComponentParameter(14, "Uid", 2605);
            // The doubled backslash makes the default value contain a literal backslash followed
            // by the letter n, not a newline character.
            builder.AddComponentParameter(15, "DefaultValue", "ЗА №\\nРАХУНКУ");
            builder.CloseComponent();
            builder.CloseElement();
        }
        builder.CloseElement();
    }
}
