/*
 * Shows a popup for date entry, laid out like the number popup. The shell receives footer buttons,
 * an optional logo and the header text through section outlets, and the body holds the label, a
 * DateInput and the number pad, both given the injected input mediator. There is no decimal-point
 * step here. Confirming writes the value to the current payment's variables for virtual inputs, or
 * to the attached input otherwise, then the base class closes the keyboard and raises the model's
 * OnNext.
 */
using System.Threading.Tasks;
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.PopupKeyboards.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.Date;
using Galdelin.Kiosk.App.BlazorApp.Components.Keyboards;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout.Popup;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout.Popup.Headers;
using Galdelin.Kiosk.App.BlazorApp.Helpers;
using Galdelin.Kiosk.App.BlazorApp.State.Interfaces.Inputs;
using Galdelin.Kiosk.Data.Enums;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Sections;
using Microsoft.Extensions.Logging;
using Utilities.ExtensionHelpers;

namespace Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.PopupKeyboards.DatePicker;

public class DatePickerKeyboard : PopupKeyboardBase<DatePickerKeyboardModel>
{
    private const string CssScope = "b-69krmwwm6s";

    [Inject] private IInputMediator InputMediator { get; set; }


    #region Overrides of PopupKeyboardBase<DatePickerKeyboardModel>

    /// <summary>
    /// Adds nothing. The header and label are filled by the base class's async after-render hook,
    /// which the framework calls alongside this one.
    /// </summary>
    protected override void OnAfterRender(bool firstRender)
    {
        base.OnAfterRender(firstRender);
    }

    #endregion

    /// <summary>
    /// Leaves both the attached input and the payment untouched. The base call only closes the
    /// keyboard and raises the model callback.
    /// </summary>
    public override async Task OnBack()
    {
        await base.OnBack();
    }

    public override async Task OnNext()
    {

        if (Input != null)
        {
            // The entry is logged before any save, with Name and HeaderMessage showing which field
            // it came from.
            Logger.LogInformation($"Збереження введеної інформації: ({Input.Name}) [{HeaderMessage}] => {Input.Content.HideMiddle()}");
            
            // For a virtual input, Input.Text is stored as a payment variable named by
            // BindToProperty, tagged as Input. An empty property name or no current payment means
            // nothing is saved.
            if (AttachedInput.IsVirtualComponent)
            {
                var bindToProperty = AttachedInput.BindToProperty;
                    
                if (!string.IsNullOrEmpty(bindToProperty) && Payment != null)
                {
                    Payment.Variables.Update(bindToProperty, Input.Text, VariableType.Input);
                }
            }
            else
            {
                // Other inputs get the DateInput's Content copied into them.
                await AttachedInput.SetContent(Input.Content);
            }
        }
        
        // Must follow the save because the base closes the keyboard and raises Model.OnNext, whose
        // handler then sees the stored value.
        await base.OnNext();
    }

    public override async Task OnClose()
    {
        await base.OnClose();
    }

    /// <summary>
    /// OnClose is wired to the layout's close action, and BuildBody becomes its Body. Keep the
    /// sequence numbers unique and unchanged so render diffs stay stable.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PopupServicePageLayout>(0);
        builder.AddComponentParameter(1, "OnCloseAction", EventCallback.Factory.Create(this, OnClose));
        builder.AddAttribute(2, "Body", (RenderFragment)BuildBody);
        builder.CloseComponent();
    }

    private void BuildBody(RenderTreeBuilder builder)
    {
        // These blocks appear in the layout's outlets, not here: footer buttons, header icon and
        // header text.
        builder.OpenComponent<SectionContent>(3);
        builder.AddComponentParameter(4, "SectionId", PopupServicePageLayout.FooterButtonsSection);
        builder.AddAttribute(5, "ChildContent", (RenderFragment)BuildFooterButtons);
        builder.CloseComponent();

        // The header icon outlet stays empty when no logo URL is set.
        if (!string.IsNullOrEmpty(Model.LogoImageUrl))
        {
            builder.OpenComponent<SectionContent>(12);
            builder.AddComponentParameter(13, "SectionId", PopupServiceHeader.HeaderServiceIconSection);
            builder.AddAttribute(14, "ChildContent", (RenderFragment)BuildLogo);
            builder.CloseComponent();
        }

        builder.OpenComponent<SectionContent>(19);
        builder.AddComponentParameter(20, "SectionId", PopupServiceHeader.HeaderTextBlockSection);
        builder.AddAttribute(21, "ChildContent", (RenderFragment)(header => header.AddContent(22, HeaderMessage)));
        builder.CloseComponent();
        builder.AddMarkupContent(23, "\n\n        ");

        builder.OpenElement(24, "div");
        builder.AddAttribute(25, "class", "stack-panel-vertical keyboard-popup-content-block");
        builder.AddAttribute(26, CssScope);

        builder.OpenElement(27, "div");
        builder.AddAttribute(28, "class", "stack-panel-vertical input-block");
        builder.AddAttribute(29, CssScope);

        builder.OpenElement(30, "span");
        builder.AddAttribute(31, CssScope);
        builder.AddContent(32, LabelMessage);
        builder.CloseElement();
        builder.AddMarkupContent(33, "\n                ");

        builder.OpenComponent<DateInput>(34);
        builder.AddComponentParameter(35, "InputMediator", InputMediator);
        builder.AddComponentParameter(36, "AttachedInput", AttachedInput);
        builder.AddComponentParameter(37, "HighlightHasError", true);
        // Here the width-660 class goes on the DateInput itself rather than on the wrapping block.
        builder.AddComponentParameter(38, "CssClass", "width-660");
        // The DateInput reports completeness through IsCompleteChanged into InputComplete. Because
        // the callback's receiver is this component, the popup re-renders and the Next button
        // becomes enabled only once the date is complete.
        builder.AddComponentParameter(39, "IsComplete", InputComplete);
        builder.AddComponentParameter(40, "IsCompleteChanged", EventCallback.Factory.Create<bool>(this, value => InputComplete = value));
        // The captured DateInput becomes Input, which OnNext logs and saves from.
        builder.AddComponentReferenceCapture(41, value => Input = (DateInput)value);
        builder.CloseComponent();

        builder.CloseElement();
        builder.AddMarkupContent(42, "\n\n            ");

        // Date digits are entered on the same NumberKeyboard used for numbers, given the mediator
        // instance the DateInput also receives.
        builder.OpenComponent<NumberKeyboard>(43);
        builder.AddComponentParameter(44, "InputMediator", InputMediator);
        builder.AddComponentParameter(45, "IsLightTheme", true);
        builder.CloseComponent();

        builder.CloseElement();
    }

    private void BuildFooterButtons(RenderTreeBuilder builder)
    {
        builder.OpenComponent<BackButton>(6);
        builder.AddComponentParameter(7, "OnClickAction", EventCallback.Factory.Create(this, OnBack));
        builder.CloseComponent();
        builder.AddMarkupContent(8, "\n            ");
        builder.OpenComponent<NextButton>(9);
        builder.AddComponentParameter(10, "Disabled", IsNextButtonDisabled);
        builder.AddComponentParameter(11, "OnClickAction", EventCallback.Factory.Create(this, OnNext));
        builder.CloseComponent();
    }

    private void BuildLogo(RenderTreeBuilder builder)
    {
        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "header-logo-image");
        builder.AddAttribute(17, "style", "background-image: " + CssHelper.NormalizeUrl(Model.LogoImageUrl));
        builder.AddAttribute(18, CssScope);
        builder.CloseElement();
    }
}
