/*
 * Renders an address field as a translated title above one text box on an English keyboard. The
 * box reads from and writes to the AddressInput model directly. Typed text goes to Input.Value,
 * visibility goes to Input.ShowInput, and each change in completeness goes to
 * Input.IsInputComplete, which is how the field reports that it is filled. Clicks are passed to
 * the shared OnClick handler.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Generic.Components.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Inputs;
using Galdelin.Kiosk.Utilities.ExtensionHelpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.CompilerServices;
using Garvifen.BusinessObjects.Enums;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Generic.Components;

public class AddressInputComponent : BaseInputComponent<AddressInput>
{
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // With no Input set, nothing is rendered, so every Input access below can assume a model
        // is present.
        if (Input == null)
            return;

        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "input-item-block");
        __builder.AddAttribute(2, "b-hiuapszcmw");

        __builder.OpenElement(3, "span");
        __builder.AddAttribute(4, "class", "input-title");
        __builder.AddAttribute(5, "b-hiuapszcmw");
        __builder.AddContent(6, TryTranslate(Input.DisplayValue));
        __builder.CloseElement();

        __builder.AddMarkupContent(7, "\n        ");
        // The display pattern and the three masks are not fixed here. All four come from the
        // model, so the page data sets the address format.
        __builder.OpenComponent<Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.TextBoxes.ExtTextBox>(8);
        __builder.AddComponentParameter(9, "CssClass", FilledCssClass);
        __builder.AddComponentParameter(10, "DisplayPattern", Input.DisplayPattern);
        __builder.AddComponentParameter(11, "CompleteMask", Input.CompleteMask);
        __builder.AddComponentParameter(12, "ProcessMask", Input.ProcessMask);
        __builder.AddComponentParameter(13, "FullMask", Input.FullMask);
        // The English keyboard is fixed. AutoShift and CapsLocked are passed on from the model
        // unchanged.
        __builder.AddComponentParameter(14, "KeyboardType", KeyboardType.EngInput);
        __builder.AddComponentParameter(15, "AutoShift", Input.AutoShift);
        __builder.AddComponentParameter(16, "CapsLocked", Input.CapsLocked);
        __builder.AddComponentParameter(17, "Disabled", Input.IsReadonly);
        __builder.AddComponentParameter(18, "IsTextBinding", true);
        // Each completeness report from the box overwrites the model's flag, so IsInputComplete
        // holds the box's latest report.
        __builder.AddComponentParameter(19, "IsCompleteChanged", EventCallback.Factory.Create<bool>(this, (val) => { Input.IsInputComplete = val; }));
        // Tag is DetailedDescription passed through ForceDefaultIfIsNullOrEmpty, with DisplayValue
        // as the default.
        __builder.AddComponentParameter(20, "Tag", Input.DetailedDescription.ForceDefaultIfIsNullOrEmpty(Input.DisplayValue));
        __builder.AddComponentParameter(21, "OnClick", EventCallback.Factory.Create<Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.Base.BaseInput>(this, OnClick));
        __builder.AddComponentParameter(22, "Text", Input.Value);
        // This is a two-way binding. The callback stores new text in Input.Value, and the next
        // render hands it back as Text, which keeps box and model in step.
        __builder.AddComponentParameter(23, "TextChanged", EventCallback.Factory.Create<string>(this, RuntimeHelpers.CreateInferredEventCallback<string>(this, __value => Input.Value = __value, Input.Value)));
        __builder.AddComponentParameter(24, "ShowInput", Input.ShowInput);
        __builder.AddComponentParameter(25, "ShowInputChanged", EventCallback.Factory.Create<bool>(this, RuntimeHelpers.CreateInferredEventCallback<bool>(this, __value => Input.ShowInput = __value, Input.ShowInput)));
        __builder.CloseComponent();
        __builder.CloseElement();
    }
}
