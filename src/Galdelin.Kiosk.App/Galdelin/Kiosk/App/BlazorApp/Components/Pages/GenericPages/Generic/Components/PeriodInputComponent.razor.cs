/*
 * Renders a titled pair of date text boxes, one bound to Input.Begin.Date and one to
 * Input.End.Date, each writing its edited string straight back. Both boxes share the Input's
 * IsReadonly, ShowInput and IsInputComplete flags. Either box can toggle keyboard visibility for
 * both, and IsInputComplete holds whichever completion report arrived last rather than the state
 * of both dates together. Begin and End are dereferenced without a check, so they must be set
 * whenever Input is.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.TextBoxes;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Generic.Components.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Inputs;
using BaseInput = Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.Base.BaseInput;

using Garvifen.BusinessObjects.Enums;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Generic.Components;

public class PeriodInputComponent : BaseInputComponent<PeriodInput>
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // A null Input renders nothing, which also keeps Begin and End from being read.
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
        // The container classes begin-date and end-date are the only layout difference between the
        // two otherwise matching boxes; no mask is passed here, only the date keyboard.
        builder.AddComponentParameter(9, "ContainerClass", "begin-date");
        builder.AddComponentParameter(10, "CssClass", FilledCssClass);
        builder.AddComponentParameter(11, "KeyboardType", KeyboardType.Date);
        builder.AddComponentParameter(12, "Disabled", Input.IsReadonly);
        // Shares IsInputComplete with the end box's callback, so a completed begin date can be
        // overwritten by an incomplete end date, and the reverse.
        builder.AddComponentParameter(13, "IsCompleteChanged",
            EventCallback.Factory.Create<bool>(this, complete => Input.IsInputComplete = complete));
        builder.AddComponentParameter(14, "IsTextBinding", true);
        builder.AddComponentParameter(15, "Tag", "1996");
        builder.AddComponentParameter(16, "OnClick", EventCallback.Factory.Create<BaseInput>(this, OnClick));
        builder.AddComponentParameter(17, "Text", Input.Begin.Date);
        builder.AddComponentParameter(18, "TextChanged",
            EventCallback.Factory.Create<string>(this, value => Input.Begin.Date = value));
        // Both boxes read and write the same ShowInput flag.
        builder.AddComponentParameter(19, "ShowInput", Input.ShowInput);
        builder.AddComponentParameter(20, "ShowInputChanged",
            EventCallback.Factory.Create<bool>(this, show => Input.ShowInput = show));
        builder.CloseComponent();

        builder.AddMarkupContent(21, "\n\n        ");

        builder.OpenComponent<ExtTextBox>(22);
        builder.AddComponentParameter(23, "ContainerClass", "end-date");
        builder.AddComponentParameter(24, "CssClass", FilledCssClass);
        builder.AddComponentParameter(25, "KeyboardType", KeyboardType.Date);
        builder.AddComponentParameter(26, "Disabled", Input.IsReadonly);
        builder.AddComponentParameter(27, "IsTextBinding", true);
        builder.AddComponentParameter(28, "IsCompleteChanged",
            EventCallback.Factory.Create<bool>(this, complete => Input.IsInputComplete = complete));
        builder.AddComponentParameter(29, "Tag", "3107");
        builder.AddComponentParameter(30, "OnClick", EventCallback.Factory.Create<BaseInput>(this, OnClick));
        // The end date travels as a string, like the begin date, with no conversion and no
        // ordering check against Begin here.
        builder.AddComponentParameter(31, "Text", Input.End.Date);
        builder.AddComponentParameter(32, "TextChanged",
            EventCallback.Factory.Create<string>(this, value => Input.End.Date = value));
        builder.AddComponentParameter(33, "ShowInput", Input.ShowInput);
        builder.AddComponentParameter(34, "ShowInputChanged",
            EventCallback.Factory.Create<bool>(this, show => Input.ShowInput = show));
        builder.CloseComponent();

        builder.CloseElement();
    }
}
