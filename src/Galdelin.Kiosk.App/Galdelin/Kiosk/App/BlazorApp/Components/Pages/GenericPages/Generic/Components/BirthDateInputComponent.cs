/*
 * Renders a birth date as a translated title above a row of three digit-keyboard text boxes for
 * day, month and year. Each box has fixed regular expressions. ProcessMask matches zero up to the
 * full number of digits, FullMask matches exactly the full number, and CompleteMask matches only
 * an allowed value. Each box converts its text into a separate nullable number on the model. All
 * three boxes share the model's single IsInputComplete and ShowInput values. A click on any box
 * goes to the shared OnClick handler.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Generic.Components.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Inputs;
using Galdelin.Kiosk.App.BlazorApp.Converters;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.CompilerServices;
using Garvifen.BusinessObjects.Enums;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Generic.Components;

public class BirthDateInputComponent : BaseInputComponent<BirthDateInput>
{
    private string _dayText;
    private string _monthText;

    private string DayText() => _dayText != null && IntConverters.ToNullable(_dayText) == Input.Day ? _dayText : IntConverters.ToString(Input.Day, "D");

    private string MonthText() => _monthText != null && IntConverters.ToNullable(_monthText) == Input.Month ? _monthText : IntConverters.ToString(Input.Month, "D");

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // With no Input set, nothing is rendered, so the three boxes below never see a null model.
        if (Input == null)
            return;

        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "input-item-block");
        __builder.AddAttribute(2, "b-86kww6zu8h");

        __builder.OpenElement(3, "span");
        __builder.AddAttribute(4, "class", "input-title");
        __builder.AddAttribute(5, "b-86kww6zu8h");
        __builder.AddContent(6, TryTranslate(Input.DisplayValue));
        __builder.CloseElement();

        __builder.AddMarkupContent(7, "\n        ");

        // The day, month and year boxes sit inside this one row element in that order, and it is
        // closed just before the outer div.
        __builder.OpenElement(8, "div");
        __builder.AddAttribute(9, "class", "birth-date-input-row");
        __builder.AddAttribute(10, "b-86kww6zu8h");

        // Day
        __builder.OpenComponent<Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.TextBoxes.ExtTextBox>(11);
        __builder.AddComponentParameter(12, "CssClass", FilledCssClass);
        __builder.AddComponentParameter(13, "DisplayPattern", "**");
        // Day is complete only as two digits from 01 to 31. For example, "07" and "31" match, but
        // "7" does not, and neither does "32", although "32" still matches FullMask.
        __builder.AddComponentParameter(14, "CompleteMask", @"^(0[1-9]|[12]\d|3[01])$");
        // The empty string and any one or two digits match, so "" and "3" pass here even though
        // neither matches CompleteMask.
        __builder.AddComponentParameter(15, "ProcessMask", @"^\d{0,2}$");
        __builder.AddComponentParameter(16, "FullMask", @"^\d{2}$");
        __builder.AddComponentParameter(17, "KeyboardType", KeyboardType.DigitInput);
        __builder.AddComponentParameter(18, "Disabled", Input.IsReadonly);
        __builder.AddComponentParameter(19, "IsTextBinding", true);
        // All three boxes write this same flag, so IsInputComplete holds whichever box reported
        // last, not a combination of the three.
        __builder.AddComponentParameter(20, "IsCompleteChanged", EventCallback.Factory.Create<bool>(this, (val) => { Input.IsInputComplete = val; }));
        __builder.AddComponentParameter(21, "Tag", "2083");
        __builder.AddComponentParameter(22, "OnClick", EventCallback.Factory.Create<Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.Base.BaseInput>(this, OnClick));
        // ShowInput is bound on all three boxes, so a change coming from any one of them reaches
        // the other two on the next render.
        __builder.AddComponentParameter(23, "ShowInput", Input.ShowInput);
        __builder.AddComponentParameter(24, "ShowInputChanged", EventCallback.Factory.Create<bool>(this, RuntimeHelpers.CreateInferredEventCallback<bool>(this, __value => Input.ShowInput = __value, Input.ShowInput)));
        // The box shows the typed text while it still converts to Input.Day, otherwise Input.Day
        // through IntConverters.ToString with format "D". Typed text comes
        // back through IntConverters.ToNullable, so the model keeps a number rather than the
        // string.
        __builder.AddComponentParameter(25, "Text", DayText());
        __builder.AddComponentParameter(26, "TextChanged", EventCallback.Factory.Create<string>(this, RuntimeHelpers.CreateInferredEventCallback<string>(this, val => { _dayText = val; Input.Day = IntConverters.ToNullable(val); }, DayText())));
        __builder.CloseComponent();

        // Sequence numbers continue across the three boxes without reuse. Blazor's diffing relies
        // on each one being a fixed, unique constant, so any added parameter needs a number of its
        // own.
        __builder.AddMarkupContent(27, "\n\n            ");

        // Month
        __builder.OpenComponent<Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.TextBoxes.ExtTextBox>(28);
        __builder.AddComponentParameter(29, "CssClass", FilledCssClass);
        __builder.AddComponentParameter(30, "DisplayPattern", "**");
        // Month is complete only for 01 through 12. For example, "09" matches, while "9", "00" and
        // "13" do not.
        __builder.AddComponentParameter(31, "CompleteMask", @"^(0[1-9]|1[0-2])$");
        __builder.AddComponentParameter(32, "ProcessMask", @"^\d{0,2}$");
        __builder.AddComponentParameter(33, "FullMask", @"^\d{2}$");
        __builder.AddComponentParameter(34, "KeyboardType", KeyboardType.DigitInput);
        __builder.AddComponentParameter(35, "Disabled", Input.IsReadonly);
        __builder.AddComponentParameter(36, "IsTextBinding", true);
        __builder.AddComponentParameter(37, "IsCompleteChanged", EventCallback.Factory.Create<bool>(this, (val) => { Input.IsInputComplete = val; }));
        __builder.AddComponentParameter(38, "Tag", "2082");
        __builder.AddComponentParameter(39, "OnClick", EventCallback.Factory.Create<Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.Base.BaseInput>(this, OnClick));
        __builder.AddComponentParameter(40, "ShowInput", Input.ShowInput);
        __builder.AddComponentParameter(41, "ShowInputChanged", EventCallback.Factory.Create<bool>(this, RuntimeHelpers.CreateInferredEventCallback<bool>(this, __value => Input.ShowInput = __value, Input.ShowInput)));
        // Month is converted the same way as day, into Input.Month.
        __builder.AddComponentParameter(42, "Text", MonthText());
        __builder.AddComponentParameter(43, "TextChanged", EventCallback.Factory.Create<string>(this, RuntimeHelpers.CreateInferredEventCallback<string>(this, val => { _monthText = val; Input.Month = IntConverters.ToNullable(val); }, MonthText())));
        __builder.CloseComponent();

        __builder.AddMarkupContent(44, "\n\n            ");

        // Year
        __builder.OpenComponent<Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.TextBoxes.ExtTextBox>(45);
        __builder.AddComponentParameter(46, "CssClass", FilledCssClass);
        // The year box shows four slots and accepts up to four digits, against two for day and
        // month.
        __builder.AddComponentParameter(47, "DisplayPattern", "****");
        // Year is complete for four digits starting with 1 or 2, that is 1000 to 2999. For
        // example, "1985" matches, while "0985" and "3000" do not.
        __builder.AddComponentParameter(48, "CompleteMask", @"^[12]\d{3}$");
        __builder.AddComponentParameter(49, "ProcessMask", @"^\d{0,4}$");
        __builder.AddComponentParameter(50, "FullMask", @"^\d{4}$");
        __builder.AddComponentParameter(51, "KeyboardType", KeyboardType.DigitInput);
        __builder.AddComponentParameter(52, "Disabled", Input.IsReadonly);
        __builder.AddComponentParameter(53, "IsTextBinding", true);
        __builder.AddComponentParameter(54, "IsCompleteChanged", EventCallback.Factory.Create<bool>(this, (val) => { Input.IsInputComplete = val; }));
        __builder.AddComponentParameter(55, "Tag", "2081");
        __builder.AddComponentParameter(56, "OnClick", EventCallback.Factory.Create<Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.Base.BaseInput>(this, OnClick));
        __builder.AddComponentParameter(57, "ShowInput", Input.ShowInput);
        __builder.AddComponentParameter(58, "ShowInputChanged", EventCallback.Factory.Create<bool>(this, RuntimeHelpers.CreateInferredEventCallback<bool>(this, __value => Input.ShowInput = __value, Input.ShowInput)));
        __builder.AddComponentParameter(59, "Text", IntConverters.ToString(Input.Year, "D"));
        // The year text goes through IntConverters.ToNullable, like day and month, and is stored
        // in Input.Year.
        __builder.AddComponentParameter(60, "TextChanged", EventCallback.Factory.Create<string>(this, RuntimeHelpers.CreateInferredEventCallback<string>(this, val => Input.Year = IntConverters.ToNullable(val), IntConverters.ToString(Input.Year, "D"))));
        __builder.CloseComponent();

        __builder.CloseElement(); // birth-date-input-row
        __builder.CloseElement(); // outer div
    }
}
