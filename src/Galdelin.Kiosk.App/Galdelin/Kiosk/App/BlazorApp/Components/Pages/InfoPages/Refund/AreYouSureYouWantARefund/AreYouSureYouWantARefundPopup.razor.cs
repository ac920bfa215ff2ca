/*
 * Confirmation popup for withdrawing a payment. Yes logs the choice, copies the model's PayId into
 * the shared refund context and opens the phone-entry popup with 60. No logs the refusal and
 * closes the dialog.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Layout.Popup;
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.InfoPages.Refund.Base;
using Microsoft.Extensions.Logging;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.InfoPages.Refund.AreYouSureYouWantARefund;

public partial class AreYouSureYouWantARefundPopup : BaseRefundPopup<AreYouSureYouWantARefundModel>
{
    private Task YesClickAsync()
    {
        Logger.LogInformation($"Клієнт впевнений, що хоче відкликати платіж.");
        RefundContext.PayId = Model.PayId;
        UIManager.ShowRefundPhoneEnterPopup(60);
        return Task.CompletedTask;
    }

    private Task NoClickAsync()
    {
        Logger.LogInformation($"Клієнт вказав НІТ відкликанню платежу.");
        UIManager.CloseDialogWindow(true);
        return Task.CompletedTask;
    }
}
