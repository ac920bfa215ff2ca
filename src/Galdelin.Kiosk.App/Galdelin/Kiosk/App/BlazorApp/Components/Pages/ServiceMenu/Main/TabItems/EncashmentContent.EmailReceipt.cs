/*
 * The email group of the cassette collection tab ("Чек на пошту"), which BuildRenderTree names:
 * the address box (filled with the user's address, typed on the Latin pop-up keyboard), the send
 * button, the email status line and the check that PrintCheck put into HtmlCheck.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.TextBoxes;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.ServiceMenu.Components;
using Galdelin.Kiosk.App.BlazorApp.Helpers;
using Garvifen.BusinessObjects.Enums;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.ServiceMenu.Main.TabItems;

public partial class EncashmentContent
{
    /// <summary>
    /// Emits one email-wrapper div holding the address box, the send button, the status heading and
    /// the check, in that order; each element carries the same valueless scope attribute.
    /// </summary>
    private void BuildEmailReceiptContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "email-wrapper");
        builder.AddAttribute(2, "b-23sj0jcjop");

        builder.OpenComponent<ExtTextBox>(3);
        builder.AddComponentParameter(4, "Tag", "Email");
        builder.AddComponentParameter(5, "LabelText", "E-mail:");
        builder.AddComponentParameter(6, "KeyboardType", KeyboardType.EngInput);
        builder.AddComponentParameter(25, "LockedLanguage", "en-US");
        builder.AddComponentParameter(7, "NeedOpenKeyboard", true);
        builder.AddComponentParameter(8, "HighlightIsActive", true);
        builder.AddComponentParameter(9, "IsActive", true);
        // Two-way binding: the box shows EmailText and reports each edit through SetEmailText,
        // with this component as receiver, so the next render shows the updated value.
        builder.AddComponentParameter(10, "Content", EmailText);
        builder.AddComponentParameter(11, "ContentChanged", EventCallback.Factory.Create<string>(this, SetEmailText));
        // SetEmailInputRef gets the box instance once it is rendered, so it has not been called
        // before the first render completes.
        builder.AddComponentReferenceCapture(12, SetEmailInputRef);
        builder.CloseComponent();

        builder.OpenComponent<Button>(13);
        builder.AddComponentParameter(14, "Text", "Відіслати чек на e-mail");
        builder.AddComponentParameter(15, "CssClass", "command-btn");
        builder.AddComponentParameter(16, "OnClickAction", EventCallback.Factory.Create(this, OnSendReceiptToEmailClickAsync));
        builder.CloseComponent();

        builder.OpenElement(17, "h4");
        // Whether the error class is added depends on IsEmailSendErrorStatus through
        // CssHelper.IfTrue, with null given for the false case.
        builder.AddAttribute(18, "class", CssHelper.Combine("encash-status", new[] { CssHelper.IfTrue(IsEmailSendErrorStatus, "error", null) }));
        builder.AddAttribute(19, "b-23sj0jcjop");
        builder.AddContent(20, EmailSendStatusText);
        builder.CloseElement();

        builder.OpenElement(21, "div");
        builder.AddAttribute(22, "class", "encash-check");
        builder.AddAttribute(23, "b-23sj0jcjop");
        // HtmlCheck is inserted as raw markup, not escaped text, so the check's tags render as
        // HTML.
        builder.AddMarkupContent(24, HtmlCheck);
        builder.CloseElement();

        // Closes the email-wrapper div, the first element opened in this method.
        builder.CloseElement();
    }
}
