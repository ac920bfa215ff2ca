/*
 * Shows a message box with an error icon, a translated prompt, a close button and two document
 * buttons. Each document button captures its own PassportType and, when clicked, hands that type
 * to UIManager.LoadSharePassportPage.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.Radio.PassportSelect;
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.Base;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.PassportEnterRequired.NeedToSharePassport;

/// <summary>
/// Попап запиту на введення документа (посвідчення особи або ID-картки).
/// Користувач обирає тип документа:
/// <see cref="PassportType.Passport"/> або <see cref="PassportType.IDCard"/> — і відкривається
/// сторінка введення обраного документа.
/// </summary>
public class NeedToSharePassportPopup : PopupBase<NeedToSharePassportModel>
{
    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "message-box-background message-box-typography message-box");
        builder.AddMarkupContent(3, "<div class=\"message-box-error-icon\"></div>");

        builder.OpenComponent<Translate>(4);
        builder.AddComponentParameter(5, "Uid", 2971);
        builder.AddComponentParameter(6, "DefaultValue", "Будь ласка, заповніть відсутню інформацію\\nодного з видів документів:");
        builder.CloseComponent();

        builder.OpenComponent<ClosePopupButton>(8);
        builder.AddComponentParameter(9, "CssClass", "message-box-close-btn");
        builder.AddComponentParameter(10, "OnClickAction", EventCallback.Factory.Create(this, Close));
        builder.CloseComponent();

        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "stack-panel-horizontal buttons");
        // AddDocumentButton uses its start through start+6, so starting at 15 and 23 keeps the two
        // buttons' ranges (15–21 and 23–29) apart. The passport button gets the accent border and
        // the card button the secondary one.
        AddDocumentButton(builder, 15, PassportType.Passport, "btn-accent-border", 2972, "ПАСПОРТ");
        AddDocumentButton(builder, 23, PassportType.IDCard, "btn-secondary-2-border", 2973, "ID КАРТКА");
        builder.CloseElement();

        builder.CloseElement();
    }

    private void AddDocumentButton(RenderTreeBuilder builder, int sequence, PassportType passportType, string borderClass, int uid, string text)
    {
        builder.OpenComponent<MainButton>(sequence);
        // The lambda captures this call's passportType parameter, so each button passes its own
        // value rather than whichever button was built last.
        builder.AddComponentParameter(sequence + 1, "OnClickAction", EventCallback.Factory.Create(this, () => OnSelect(passportType)));
        // The popup's own CssClass is appended after the size and border classes on both buttons.
        builder.AddComponentParameter(sequence + 2, "CssClass", "btn-base btn-page-size " + borderClass + " " + CssClass);
        builder.AddAttribute(sequence + 3, "ChildContent", (RenderFragment)(content =>
        {
            // Numbers from sequence+4 belong to the nested fragment, which continues the button's
            // range instead of restarting at zero.
            content.OpenComponent<Translate>(sequence + 4);
            content.AddComponentParameter(sequence + 5, "Uid", uid);
            content.AddComponentParameter(sequence + 6, "DefaultValue", text);
            content.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private Task Close()
    {
        return Task.CompletedTask;
    }

    private Task OnSelect(PassportType passportType)
    {
        // The chosen type is the only value that differs per click; the other three arguments are
        // the same for both buttons.
        UIManager.LoadSharePassportPage(passportType, null, null, true);

        return Task.CompletedTask;
    }
}
