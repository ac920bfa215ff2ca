/*
 * Renders a date field as a translated title above one text box on the date keyboard, bound to the
 * DateInput model. The date stays a string: the box writes its text to Input.Date as it is,
 * without the number conversion the birth date field uses. No masks are passed. Completeness is
 * reported into Input.IsInputComplete and visibility into Input.ShowInput.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Generic.Components.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Inputs;
using Galdelin.Kiosk.Utilities.ExtensionHelpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.CompilerServices;
using Garvifen.BusinessObjects.Enums;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Generic.Components;

public class DateInputComponent : BaseInputComponent<DateInput>
{
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // With no Input set, nothing is rendered, so the bindings below never see a null model.
        if (Input == null)
            return;

        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "input-item-block");
        __builder.AddAttribute(2, "b-sg2ms05f7e");

        __builder.OpenElement(3, "span");
        __builder.AddAttribute(4, "class", "input-title");
        __builder.AddAttribute(5, "b-sg2ms05f7e");
        __builder.AddContent(6, TryTranslate(Input.DisplayValue));
        __builder.CloseElement();

        __builder.AddMarkupContent(7, "\n        ");
        __builder.OpenComponent<Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.TextBoxes.ExtTextBox>(8);
        __builder.AddComponentParameter(9, "CssClass", FilledCssClass);
        __builder.AddComponentParameter(10, "KeyboardType", KeyboardType.DateInput);
        // Disabled follows IsReadonly, so a read-only model gets a disabled box.
        __builder.AddComponentParameter(11, "Disabled", Input.IsReadonly);
        __builder.AddComponentParameter(12, "IsTextBinding", true);
        __builder.AddComponentParameter(13, "IsCompleteChanged", EventCallback.Factory.Create<bool>(this, (val) => { Input.IsInputComplete = val; }));
        // Tag is DetailedDescription passed through ForceDefaultIfIsNullOrEmpty, with DisplayValue
        // as the default.
        __builder.AddComponentParameter(14, "Tag", Input.DetailedDescription.ForceDefaultIfIsNullOrEmpty(Input.DisplayValue));
        __builder.AddComponentParameter(15, "OnClick", EventCallback.Factory.Create<Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.Base.BaseInput>(this, OnClick));
        __builder.AddComponentParameter(16, "Text", Input.Date);
        // The text goes into Input.Date as the string itself. Nothing here parses it or checks it
        // as a date.
        __builder.AddComponentParameter(17, "TextChanged", EventCallback.Factory.Create<string>(this, RuntimeHelpers.CreateInferredEventCallback<string>(this, __value => Input.Date = __value, Input.Date)));
        __builder.AddComponentParameter(18, "ShowInput", Input.ShowInput);
        __builder.AddComponentParameter(19, "ShowInputChanged", EventCallback.Factory.Create<bool>(this, RuntimeHelpers.CreateInferredEventCallback<bool>(this, __value => Input.ShowInput = __value, Input.ShowInput)));
        __builder.CloseComponent();
        __builder.CloseElement();
    }
}
