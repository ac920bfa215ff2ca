/*
 * Code-behind for the error-summary page: the email and save actions open popups for the main
 * payment, and printing runs in the background. Printing closes the payments receiver when it can,
 * delivers undelivered payments through MediatR, then fetches receipts for all client payments and
 * attaches each match before opening the final payment page. Receiver state errors get the answer
 * true.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Layout;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Base;
using Galdelin.Kiosk.Common;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Common.Requests;
using Galdelin.Kiosk.Controls.Commands;
using Galdelin.Kiosk.Processing;
using MediatR;
using Microsoft.AspNetCore.Components;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.Summary.PaymentSummaryError;

[Layout(typeof(PaymentSummaryPageLayout))]
[Route("/Summary/PaymentSummaryError")]
public partial class PaymentSummaryErrorPage : PageBase
{
    /// <summary>
    /// Set to true by the background task once delivery is sent, before receipts are requested.
    /// </summary>
    public bool DisableLoadReceiptsBtn;

    [Inject]
    public IPaymentsReceiver PaymentsReceiver { get; set; } = default!;
    [Inject]
    private IClienveldeNixsContext PaymentsContext { get; set; } = default!;
    [Inject]
    public PaymentsSender PaymentsSender { get; set; } = default!;
    [Inject]
    public IWindowCommands WindowCommands { get; set; } = default!;

    public IButtonCommand HomeCommand { get; set; }

    protected override void OnInitialized()
    {

        HomeCommand = WindowCommands.HomeCommandCreate(this);
        base.OnInitialized();
    }

    protected Task OnSendReceiptByEmailClick()
    {
        var payId = PaymentsContext.MainPayId;
        UIManager.ShowSendEmailReceiptPopup(payId, 60);
        return Task.CompletedTask;
    }

    protected Task OnSaveToCabinetClick()
    {
        var payId = PaymentsContext.MainPayId;
        UIManager.ShowSaveReceiptPopup(payId, null, 60);
        return Task.CompletedTask;
    }

    protected async Task OnPrintReceiptClick()
    {
        // Shown first, so it covers the page while LoadReceipts works.
        UIManager.ShowValidationWindow();
        try
        {
            await LoadReceipts();
        }
        catch (Exception e)
        {
            // The popup replaces the validation window, so the user learns that printing failed.
            Logger.Error(e);
            UIManager.ShowPrintNotImpossiblePopup(30);
        }
    }

    public override Task<bool> PaymentsReceiverStateError()
    {
        return Task.FromResult(true);
    }

    /// <summary>
    /// Starts the work with Task.Run and returns that task, so callers can observe its completion
    /// and its exceptions.
    /// </summary>
    private Task LoadReceipts(CancellationToken cancellationToken = default)
    {
        return Task.Run(async () =>
        {
            if (PaymentsReceiver.CouldBeClosed())
            {
                await PaymentsReceiver.CompleteReceiveAsync(cancellationToken, true, false);
            }

            // Sent with CancellationToken.None, so delivery runs even when the given token is
            // cancelled.
            await Mediator.Send(new DeliverUndeliveredPayments(), CancellationToken.None);

            DisableLoadReceiptsBtn = true;

            var receipts = await PaymentsReceiver.GeveldeNixReceiptsAsync(ClienveldeNixsContext.ClienveldeNixs.Select(x => x.PaymentId), cancellationToken);

            // A null or empty result shows a message box and stops here, leaving the page open and
            // no receipt attached.
            if (receipts is null || !receipts.Any())
            {
                UIManager.ShowInfoMessageBox(1912, 10);
                return;
            }

            foreach (var item in ClienveldeNixsContext.ClienveldeNixs)
            {
                // Matches PayId to PaymentId and takes the first match; payments with no match
                // keep no receipt.
                var receipt = receipts.FirstOrDefault(x => x.PayId == item.PaymentId);

                if (receipt != null)
                {
                    item.SetReceipt(receipt);
                }
            }
            
            UIManager.LoadFinalPaymentPage();

            return;
        });
    }
}
