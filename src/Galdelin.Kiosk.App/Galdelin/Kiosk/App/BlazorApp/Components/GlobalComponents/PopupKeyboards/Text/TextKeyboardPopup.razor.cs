/*
 * Text-entry popup that shows a header, an optional logo, a label, an ExtTextBox tied to
 * AttachedInput, an on-screen TextKeyboard and a remaining-character line. The text box and the
 * keyboard receive the same InputMediator. The text box reports completeness and the remaining
 * count back through change callbacks, and these re-render the popup. Next writes the entry either
 * to a payment variable (virtual inputs) or to the attached input, then defers to the base class.
 * Input, AttachedInput, Payment, Model and the message and state members come from
 * PopupKeyboardBase.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.PopupKeyboards.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.TextBoxes;
using Galdelin.Kiosk.App.BlazorApp.Components.Keyboards.TextKeyboards;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout.Popup;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout.Popup.Headers;
using Galdelin.Kiosk.App.BlazorApp.Helpers;
using Galdelin.Kiosk.App.BlazorApp.State.Interfaces.Inputs;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Sections;
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components.Rendering;
using Utilities.ExtensionHelpers;

namespace Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.PopupKeyboards.Text;

public class TextKeyboardPopup : PopupKeyboardBase<TextKeyboardPopupModel>
{
    /// <summary>
    /// This attribute is added to every element this popup renders, so the scoped style rules match
    /// them.
    /// </summary>
    private const string CssScope = "b-glpepz0ynv";

    [Inject]
    private IInputMediator InputMediator { get; set; } = default!;

    /// <summary>
    /// Only the text box's CharLeftCountChanged callback sets this value; it stays 0 until the
    /// first report.
    /// </summary>
    protected int CharLeftCount { get; set; }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        await base.OnAfterRenderAsync(firstRender);
        if (firstRender)
        {
            // The keyboard refresh handler is called once, after the first render, when the text
            // box and keyboard exist.
            await InputMediator.RefreshKeyboardHandler.InvokeNullable();
        }
    }

    public override async Task OnBack()
    {
        await base.OnBack();
    }

    public override async Task OnNext()
    {
        // Input stays null until the reference capture below has run. In that case nothing is
        // saved and the popup only advances.
        if (Input != null)
        {
            // Logs the field name, the header and the content, with the content passed through
            // HideMiddle('*') instead of logged raw.
            Logger.LogInformation($"Збереження введеної інформації: ({Input.Name}) [{HeaderMessage}] => {Input.Content.HideMiddle('*')}");

            // A virtual input has no field to write to, so the text goes into the payment variable
            // named by BindToProperty as a string. An empty key or a null Payment saves nothing.
            if (AttachedInput.IsVirtualComponent)
            {
                var bindedValueKey = AttachedInput.BindToProperty;
                if (!string.IsNullOrEmpty(bindedValueKey))
                {
                    Payment?.Variables.Update(bindedValueKey, Input.Text, Data.Enums.VariableType.String);
                }
            }
            else
            {
                // A real input receives the text box's Content, whereas the virtual branch stores
                // Input.Text.
                await AttachedInput.SetContent(Input.Content);
            }
        }
        // The base step always runs, whether or not anything was saved.
        await base.OnNext();
    }

    public override async Task OnClose()
    {
        await base.OnClose();
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<PopupServicePageLayout>(0);
        // The layout's close control calls OnClose.
        __builder.AddComponentParameter(1, "OnCloseAction", EventCallback.Factory.Create(this, OnClose));
        __builder.AddAttribute(2, "Body", (RenderFragment)(body =>
        {
            body.OpenComponent<SectionContent>(3);
            // Places the Back and Next buttons into the layout's footer section. Next follows
            // IsNextButtonDisabled.
            body.AddComponentParameter(4, "SectionId", PopupServicePageLayout.FooterButtonsSection);
            body.AddAttribute(5, "ChildContent", (RenderFragment)(footer =>
            {
                footer.OpenComponent<BackButton>(6);
                footer.AddComponentParameter(7, "OnClickAction", EventCallback.Factory.Create(this, OnBack));
                footer.CloseComponent();
                footer.AddMarkupContent(8, "\n            ");
                footer.OpenComponent<NextButton>(9);
                footer.AddComponentParameter(10, "Disabled", IsNextButtonDisabled);
                footer.AddComponentParameter(11, "OnClickAction", EventCallback.Factory.Create(this, OnNext));
                footer.CloseComponent();
            }));
            body.CloseComponent();

            // The logo section is emitted only for a non-empty URL, and CssHelper.NormalizeUrl
            // builds the background-image value.
            if (!string.IsNullOrEmpty(Model.LogoImageUrl))
            {
                body.OpenComponent<SectionContent>(12);
                body.AddComponentParameter(13, "SectionId", PopupServiceHeader.HeaderServiceIconSection);
                body.AddAttribute(14, "ChildContent", (RenderFragment)(icon =>
                {
                    icon.OpenElement(15, "div");
                    icon.AddAttribute(16, "class", "header-logo-image");
                    icon.AddAttribute(17, "style", "background-image: " + CssHelper.NormalizeUrl(Model.LogoImageUrl));
                    icon.AddAttribute(18, CssScope);
                    icon.CloseElement();
                }));
                body.CloseComponent();
            }

            body.OpenComponent<SectionContent>(19);
            body.AddComponentParameter(20, "SectionId", PopupServiceHeader.HeaderTextBlockSection);
            body.AddAttribute(21, "ChildContent", (RenderFragment)(header =>
            {
                header.AddContent(22, HeaderMessage);
            }));
            body.CloseComponent();
            body.AddMarkupContent(23, "\n\n        ");

            body.OpenElement(24, "div");
            body.AddAttribute(25, "class", "stack-panel-vertical keyboard-popup-content-block");
            body.AddAttribute(26, CssScope);

            body.OpenElement(27, "div");
            body.AddAttribute(28, "class", "stack-panel-vertical input-block");
            body.AddAttribute(29, CssScope);
            body.OpenElement(30, "span");
            body.AddAttribute(31, CssScope);
            body.AddContent(32, LabelMessage);
            body.CloseElement();
            body.AddMarkupContent(33, "\n                ");
            // The text box edits AttachedInput. It gets the shared InputMediator and highlights
            // errors.
            body.OpenComponent<ExtTextBox>(34);
            body.AddComponentParameter(35, "InputMediator", InputMediator);
            body.AddComponentParameter(36, "AttachedInput", AttachedInput);
            body.AddComponentParameter(37, "HighlightHasError", true);
            body.AddComponentParameter(38, "CssClass", "complete-input");
            body.AddComponentParameter(39, "IsComplete", InputComplete);
            // Each callback stores the reported value. The EventCallback then re-renders this
            // popup, so the Next button and the counter update.
            body.AddComponentParameter(40, "IsCompleteChanged", EventCallback.Factory.Create<bool>(this, value => InputComplete = value));
            body.AddComponentParameter(41, "CharLeftCount", CharLeftCount);
            body.AddComponentParameter(42, "CharLeftCountChanged", EventCallback.Factory.Create<int>(this, value => CharLeftCount = value));
            // The captured reference is what OnNext reads and saves.
            body.AddComponentReferenceCapture(43, component => Input = (ExtTextBox)component);
            body.CloseComponent();
            body.CloseElement();
            body.AddMarkupContent(44, "\n\n            ");

            // The keyboard receives the same mediator as the text box, in the light theme.
            body.OpenComponent<TextKeyboard>(45);
            body.AddComponentParameter(46, "InputMediator", InputMediator);
            body.AddComponentParameter(47, "IsLightTheme", true);
            body.CloseComponent();
            body.AddMarkupContent(48, "\n\n            ");

            // Two Translate pieces surround the count. Each piece passes its DefaultValue as the
            // default text.
            body.OpenElement(49, "p");
            body.AddAttribute(50, "class", "char-left");
            body.AddAttribute(51, CssScope);
            body.OpenComponent<Translate>(52);
            body.AddComponentParameter(53, "Uid", 2329);
            body.AddComponentParameter(54, "DefaultValue", "УВАГА: залишилося");
            body.CloseComponent();
            body.AddMarkupContent(55, "\n                ");
            body.OpenElement(56, "span");
            body.AddAttribute(57, "class", "char-left-count");
            body.AddAttribute(58, CssScope);
            body.AddContent(59, CharLeftCount);
            body.CloseElement();
            body.AddMarkupContent(60, "\n                ");
            body.OpenComponent<Translate>(61);
            body.AddComponentParameter(62, "Uid", 2330);
            body.AddComponentParameter(63, "DefaultValue", "символів");
            body.CloseComponent();
            body.CloseElement();

            body.CloseElement();
        }));
        __builder.CloseComponent();
    }
}

/// <summary>
/// Adds no members; it gives this popup its own model type for PopupKeyboardBase.
/// </summary>
public class TextKeyboardPopupModel : BaseKeyboardModel
{
}
