/*
 * Renders a titled amount field: the NumberInput's decimal Value is formatted to text for an
 * ExtTextBox, and each edit is parsed back into the nullable Value. The box gets one fixed amount
 * pattern as both its complete and full mask, a decimal keyboard and dot entry. It writes
 * completion and keyboard visibility straight back onto the Input object, so that object holds all
 * of the field's state.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;

using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.TextBoxes;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Generic.Components.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Inputs;
using BaseInput = Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.Base.BaseInput;
using Galdelin.Kiosk.App.BlazorApp.Converters;
using Galdelin.Kiosk.Utilities.ExtensionHelpers;

using Garvifen.BusinessObjects.Enums;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Generic.Components;

public class NumberInputComponent: BaseInputComponent<NumberInput>
{
    /// <summary>
    /// Accepts one to three digits, then any number of comma-separated groups of three, then an
    /// optional two-digit fraction; the lookahead rejects text that starts with 0.00. Example:
    /// 1,234.56 matches, 1234 does not because the fourth digit needs a comma, and 0.00 is refused.
    /// </summary>
    private const string AmountMask = @"^(?!0\.00)\d{1,3}(,\d{3})*(\.\d\d)?$";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Renders nothing until an Input is supplied.
        if (Input == null)
        {
            return;
        }

        // Formats the Value with the standard two-decimal number format string before it reaches
        // the box.
        var text = DecimalConverters.ToString(Input.Value, "N2");

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "input-item-block");

        builder.OpenElement(3, "span");
        builder.AddAttribute(4, "class", "input-title");
        builder.AddContent(6, TryTranslate(Input.DisplayValue));
        builder.CloseElement();

        builder.AddMarkupContent(7, "\n        ");

        builder.OpenComponent<ExtTextBox>(8);
        builder.AddComponentParameter(9, "CssClass", FilledCssClass);
        builder.AddComponentParameter(10, "CompleteMask", AmountMask);
        builder.AddComponentParameter(11, "FullMask", AmountMask);
        builder.AddComponentParameter(12, "KeyboardType", KeyboardType.Decimal);
        builder.AddComponentParameter(13, "Disabled", Input.IsReadonly);
        builder.AddComponentParameter(14, "UseDot", (bool?)true);
        builder.AddComponentParameter(15, "IsTextBinding", true);
        builder.AddComponentParameter(16, "IsCompleteChanged",
            EventCallback.Factory.Create<bool>(this, complete => Input.IsInputComplete = complete));
        builder.AddComponentParameter(17, "Tag",
            ValueOrDefault.ForceDefaultIfIsNullOrEmpty(Input.DetailedDescription, Input.DisplayValue));
        builder.AddComponentParameter(18, "OnClick", EventCallback.Factory.Create<BaseInput>(this, OnClick));
        builder.AddComponentParameter(19, "ShowInput", Input.ShowInput);
        builder.AddComponentParameter(20, "ShowInputChanged",
            EventCallback.Factory.Create<bool>(this, show => Input.ShowInput = show));
        builder.AddComponentParameter(21, "Text", text);
        // Edited text goes through FromStringToNullable, so Value becomes a nullable decimal
        // rather than the raw string.
        builder.AddComponentParameter(22, "TextChanged",
            EventCallback.Factory.Create<string>(this, value => Input.Value = DecimalConverters.FromStringToNullable(value)));
        builder.CloseComponent();

        builder.CloseElement();
    }
}
