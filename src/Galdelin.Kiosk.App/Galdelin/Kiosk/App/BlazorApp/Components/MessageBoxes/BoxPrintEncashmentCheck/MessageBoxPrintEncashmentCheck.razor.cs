/*
 * Shows an encashment message with a button that prints the stored receipt text and a close
 * button. Print first checks the printer state on the injected IPaymentsReceiver. Only when that
 * state is Ok does it print and close the dialog; otherwise it shows the service-disabled pop-up.
 * Neither handler invokes any model callback.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.Base;
using Galdelin.Kiosk.Common;
using Interfaces.Printers.Enum;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.BoxPrintEncashmentCheck;

public class MessageBoxPrintEncashmentCheck : PopupBase<MessageBoxPrintEncashmentCheckModel>
{
    private const string CssScope = "b-lfopeocgi8";

    [Inject] public IPaymentsReceiver PaymentsReceiver { get; set; } = null!;
    
    private async Task Print()
    {
        if (PaymentsReceiver.PrinterState == PrinterState.Ready)
        {
            // The single receipt text is wrapped in a one-element collection, and the dialog
            // closes only after the print call has completed; if printing throws, the close is
            // skipped.
            await PaymentsReceiver.PrintChecksAsync([Model.EncshmentCheck], Token);
            UIManager.CloseDialogWindow();
        }
        else
        {
            // This path makes no close call for the current dialog.
            UIManager.ShowServiceDisabledPopup();
        }
    }

    private async Task Close()
    {
        UIManager.CloseDialogWindow();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "message-box-background message-box-typography message-box");
        builder.AddAttribute(2, CssScope);
        builder.AddMarkupContent(3, $"<div class=\"receipt-black-big-icon-image\" {CssScope}></div>\n    ");

        builder.OpenElement(4, "p");
        builder.AddAttribute(5, "class", "white-space-pre-line");
        builder.AddAttribute(6, CssScope);
        // AddContent writes Message as text, so any markup in it is shown literally; the
        // white-space-pre-line class keeps its line breaks visible.
        builder.AddContent(7, Model.Message);
        builder.CloseElement();
        builder.AddMarkupContent(8, "\n    ");

        builder.OpenComponent<ClosePopupButton>(9);
        builder.AddComponentParameter(10, "CssClass", "message-box-close-btn");
        builder.AddComponentParameter(11, "OnClickAction", EventCallback.Factory.Create(this, Close));
        builder.CloseComponent();
        builder.AddMarkupContent(12, "\n    ");

        builder.OpenComponent<GreenSolidButton>(13);
        builder.AddComponentParameter(14, "OnClickAction", EventCallback.Factory.Create(this, Print));
        builder.AddAttribute(15, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<Translate>(16);
            content.AddComponentParameter(17, "Uid", 1851);
            content.AddComponentParameter(18, "DefaultValue", "ДРУКУВАТИ ЧЕК ІНКАСАЦІЇ");
            content.CloseComponent();
        }));
        builder.CloseComponent();

        builder.CloseElement();
    }
}
