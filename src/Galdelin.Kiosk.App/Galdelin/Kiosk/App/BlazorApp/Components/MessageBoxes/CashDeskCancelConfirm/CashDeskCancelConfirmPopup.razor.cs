/*
 * Asks the customer to confirm cancelling a cash payment. The cancel button runs Ok, which closes
 * the dialog and invokes the model's OnOk. Both the close button and the continue button run
 * Reject, which closes the dialog and invokes OnReject. Dismissing the pop-up therefore counts as
 * choosing to keep inserting cash. The inherited OnClose, with its ReturnToDefaultPage handling,
 * is never wired here.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.Base;
using Galdelin.Kiosk.App.Extensions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.CashDeskCancelConfirm;

public class CashDeskCancelConfirmPopup : PopupBase<CashDeskCancelConfirmPopupModel>
{
    private const string CssScope = "b-hj514d0rrz";

    private async Task Ok()
    {
        // The dialog closes before the callback runs, so the callback finds this pop-up already
        // gone; Reject keeps the same order.
        UIManager.CloseDialogWindow(Model, true);
        await Model.OnOk.SafeInvokeAsync();
    }
    
    private async Task Reject()
    {
        UIManager.CloseDialogWindow(Model, true);
        await Model.OnReject.SafeInvokeAsync();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "cancel-confirm");
        builder.AddAttribute(2, CssScope);

        // The title is a Translate component given its own CssClass, instead of being wrapped in
        // an element that carries CssScope.
        builder.OpenComponent<Translate>(3);
        builder.AddComponentParameter(4, "Uid", 3176);
        builder.AddComponentParameter(5, "DefaultValue", "ВИ ВПЕВНЕНІ, ЩО ХОЧЕТЕ СКАСУВАТИ ПЛАТІЖ?");
        builder.AddComponentParameter(6, "CssClass", "cancel-confirm-title");
        builder.CloseComponent();
        builder.AddMarkupContent(7, "\n    ");

        // The close button is bound to Reject rather than to the inherited OnClose, so
        // Model.OnClose is never invoked from this pop-up.
        builder.OpenComponent<ClosePopupButton>(8);
        builder.AddComponentParameter(9, "CssClass", "message-box-close-btn");
        builder.AddComponentParameter(10, "OnClickAction", EventCallback.Factory.Create(this, Reject));
        builder.CloseComponent();
        builder.AddMarkupContent(11, "\n    ");

        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "cancel-confirm-buttons");
        builder.AddAttribute(14, CssScope);

        // Continue and cancel are both MainButton and differ only in their CSS classes and
        // handler; the continue button is added first, so it comes first in the markup.
        builder.OpenComponent<MainButton>(15);
        builder.AddComponentParameter(16, "CssClass", "btn-base cancel-confirm-btn cancel-confirm-btn-continue");
        builder.AddComponentParameter(17, "OnClickAction", EventCallback.Factory.Create(this, Reject));
        builder.AddAttribute(18, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<Translate>(19);
            content.AddComponentParameter(20, "Uid", 3178);
            content.AddComponentParameter(21, "DefaultValue", "НІ, ПРОДОВЖИТИ ВНЕСЕННЯ ГОТІВКИ");
            content.CloseComponent();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(22, "\n        ");

        builder.OpenComponent<MainButton>(23);
        builder.AddComponentParameter(24, "CssClass", "btn-base cancel-confirm-btn cancel-confirm-btn-cancel");
        builder.AddComponentParameter(25, "OnClickAction", EventCallback.Factory.Create(this, Ok));
        builder.AddAttribute(26, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<Translate>(27);
            content.AddComponentParameter(28, "Uid", 3179);
            content.AddComponentParameter(29, "DefaultValue", "ТАК, СКАСУВАТИ ПЛАТІЖ");
            content.CloseComponent();
        }));
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseElement();
    }
}
