/*
 * Renders a titled general-purpose text box whose behaviour comes entirely from the SimpleInput:
 * its masks and pattern, keyboard and entry settings, placeholder and read-only state are all
 * passed through unchanged. Value is bound as a plain string. Completion and keyboard visibility
 * reported by the box are written back onto the Input.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.TextBoxes;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Generic.Components.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Inputs;
using BaseInput = Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.Base.BaseInput;
using Galdelin.Kiosk.Utilities.ExtensionHelpers;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Generic.Components;

public class SimpleInputComponent : BaseInputComponent<SimpleInput>
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Renders nothing until an Input is supplied.
        if (Input == null)
        {
            return;
        }

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "input-item-block");

        builder.OpenElement(3, "span");
        builder.AddAttribute(4, "class", "input-title");
        builder.AddContent(6, TryTranslate(Input.DisplayValue));
        builder.CloseElement();

        builder.AddMarkupContent(7, "\n        ");

        builder.OpenComponent<ExtTextBox>(8);
        builder.AddComponentParameter(9, "CssClass", FilledCssClass);
        builder.AddComponentParameter(10, "DisplayPattern", Input.DisplayPattern);
        builder.AddComponentParameter(11, "CompleteMask", Input.CompleteMask);
        builder.AddComponentParameter(12, "ProcessMask", Input.ProcessMask);
        builder.AddComponentParameter(13, "FullMask", Input.FullMask);
        builder.AddComponentParameter(14, "KeyboardType", Input.KeyboardType);
        builder.AddComponentParameter(15, "AutoShift", Input.AutoShift);
        builder.AddComponentParameter(16, "CapsLocked", Input.CapsLocked);
        builder.AddComponentParameter(17, "Disabled", Input.IsReadonly);
        builder.AddComponentParameter(18, "CueText", Input.PlaceHolderText);
        builder.AddComponentParameter(19, "IsTextBinding", true);
        // The box's completion report overwrites Input.IsInputComplete on every change.
        builder.AddComponentParameter(20, "IsCompleteChanged",
            EventCallback.Factory.Create<bool>(this, complete => Input.IsInputComplete = complete));
        // Tag comes from ForceDefaultIfIsNullOrEmpty, given DetailedDescription with DisplayValue
        // as the fallback argument.
        builder.AddComponentParameter(21, "Tag",
            ValueOrDefault.ForceDefaultIfIsNullOrEmpty(Input.DetailedDescription, Input.DisplayValue));
        builder.AddComponentParameter(22, "OnClick", EventCallback.Factory.Create<BaseInput>(this, OnClick));
        // Unlike the amount field, the text is bound without conversion, so Value holds exactly
        // what the box reports.
        builder.AddComponentParameter(23, "Text", Input.Value);
        builder.AddComponentParameter(24, "TextChanged",
            EventCallback.Factory.Create<string>(this, value => Input.Value = value));
        // ShowInput is two-way: visibility changes from the box are written back to the Input.
        builder.AddComponentParameter(25, "ShowInput", Input.ShowInput);
        builder.AddComponentParameter(26, "ShowInputChanged",
            EventCallback.Factory.Create<bool>(this, show => Input.ShowInput = show));
        builder.CloseComponent();

        builder.CloseElement();
    }
}
