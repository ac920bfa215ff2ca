/*
 * Renders a lookup-list field as a translated caption above a masked text box, with the field
 * model passed straight through as the box's settings. Text, completeness and ShowInput are bound
 * both ways: the box reads them from Input, and its change callbacks write them back to Input.
 * Translation, the fill CSS class and OnClick come from the shared input base component.
 */
using Garvifen.BusinessObjects.Enums;
using Interfaces.Languages;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Inputs;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Generic.Components.Base;
using Galdelin.Kiosk.Utilities.ExtensionHelpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Generic.Components
{
    public class LookupListInputComponent : BaseInputComponent<LookupListInput>
    {
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // When Input is null, nothing is rendered.
            if (Input != null)
            {
                __builder.OpenElement(0, "div");
                __builder.AddAttribute(1, "class", "input-item-block");
                __builder.AddAttribute(2, "b-j1vp0mj68j");
                __builder.OpenElement(3, "span");
                __builder.AddAttribute(4, "class", "input-title");
                __builder.AddAttribute(5, "b-j1vp0mj68j");
                __builder.AddContent(6, TryTranslate(Input.DisplayValue));
                __builder.CloseElement();
                __builder.AddMarkupContent(7, "\n        ");
                __builder.OpenComponent<Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.TextBoxes.ExtTextBox>(8);
                __builder.AddComponentParameter(9, "CssClass", FilledCssClass);
                // The display pattern, masks, keyboard type and shift/caps flags come from the
                // field model unchanged, so this component applies no formatting rules of its own.
                __builder.AddComponentParameter(10, "DisplayPattern", Input.DisplayPattern);
                __builder.AddComponentParameter(11, "CompleteMask", Input.CompleteMask);
                __builder.AddComponentParameter(12, "ProcessMask", Input.ProcessMask);
                __builder.AddComponentParameter(13, "FullMask", Input.FullMask);
                __builder.AddComponentParameter(14, "KeyboardType", Input.KeyboardType);
                __builder.AddComponentParameter(15, "AutoShift", Input.AutoShift);
                __builder.AddComponentParameter(16, "CapsLocked", Input.CapsLocked);
                __builder.AddComponentParameter(17, "Disabled", Input.IsReadonly);
                // IsTextBinding is set to true so that the box exchanges its value through Text
                // and TextChanged below.
                __builder.AddComponentParameter(18, "IsTextBinding", true);
                // The box reports whether the mask is satisfied. That result is stored on the
                // field as IsInputComplete.
                __builder.AddComponentParameter(19, "IsCompleteChanged", EventCallback.Factory.Create<bool>(this, val => Input.IsInputComplete = val));
                // The tag is DetailedDescription, with DisplayValue passed as the default for the
                // null-or-empty case. A field without a detailed description is therefore tagged
                // with its caption.
                __builder.AddComponentParameter(20, "Tag", ValueOrDefault.ForceDefaultIfIsNullOrEmpty(Input.DetailedDescription, Input.DisplayValue));
                __builder.AddComponentParameter(21, "OnClick", EventCallback.Factory.Create(this, OnClick));
                __builder.AddComponentParameter(22, "Text", Input.Value);
                // Each edit the box reports replaces Input.Value. The next render then passes that
                // same value back in as Text.
                __builder.AddComponentParameter(23, "TextChanged", EventCallback.Factory.Create<string>(this, value => Input.Value = value));
                __builder.AddComponentParameter(24, "ShowInput", Input.ShowInput);
                // The box can change ShowInput itself. Writing it back to Input keeps the model
                // and the widget's visible state the same.
                __builder.AddComponentParameter(25, "ShowInputChanged", EventCallback.Factory.Create<bool>(this, value => Input.ShowInput = value));
                __builder.CloseComponent();
                __builder.CloseElement();
            }
        }
    }
}
