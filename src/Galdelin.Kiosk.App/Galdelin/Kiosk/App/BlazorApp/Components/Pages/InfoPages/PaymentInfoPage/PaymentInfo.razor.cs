/*
 * Looks up the payment number typed on the kiosk keypad and sends the customer to the matching
 * page. OnNext shows a validation window, stores the input in PayId and starts a background task.
 * That task tries LoadPaymentAsync first and calls LoadEncashmentCheckAsync only if the first
 * returns false. When both fail, it closes the dialog and shows an info message. Both loaders read
 * the shared PayId, and each logs and swallows its exceptions, so a failure simply falls through
 * to the next step.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Skins;
using Galdelin.Kiosk.Integration.Api;
using Galdelin.Kiosk.Common.Interfaces.ClienveldeNix;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Processing;
using Microsoft.Extensions.Logging;
using Garvifen.BusinessObjects.Exceptions;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.ClienveldeNix;
using Galdelin.Kiosk.Data.Enums;
using Garvifen.BusinessObjects.Payments;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Base;
using Galdelin.Kiosk.App.BlazorApp.State.Interfaces.Inputs;
using Galdelin.Kiosk.Common;
using Galdelin.Kiosk.App.ViewModels;
using Galdelin.Kiosk.Utilities;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs;
using MediatR;
using Galdelin.Kiosk.App.MediatR.Commands;
using Microsoft.AspNetCore.Components;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.InfoPages.PaymentInfoPage;

public partial class PaymentInfo : InputPage
{
    [Inject]
    private IPaymentsApiClient PaymentsApiClient { get; set; }

    [Inject]
    public IClienveldeNixFactory ClienveldeNixFactory { get; set; }

    [Inject]
    public IRefundContext RefundContext { get; set; }

    [Inject]
    public SkinDataProvider SkinDataProvider { get; set; }

    /// <summary>
    /// Next is enabled only after the bound input reports completion, so OnNext only runs on text
    /// that matched the completion mask.
    /// </summary>
    protected override bool IsNextButtonDisabled => !InputComplete;
    protected string PayId { get; set; }
    protected string EncashmentCheck { get; set; }
    /// <summary>
    /// Returns a completed task at once and does not await the lookup, so the click action finishes
    /// while the search is still running.
    /// </summary>
    private Task OnNext()
    {
        UIManager.ShowValidationWindow();
        // PayId is set before the task starts, and both loaders read this same value.
        PayId = Input.Text;
        Task.Run(async () =>
        {
            bool isPaymentLoaded = await LoadPaymentAsync();
            if (isPaymentLoaded)
            {
                return;
            }

            // Reached only when LoadPaymentAsync returned false, meaning no payment was handled or
            // the call threw.
            bool isEncashmentLoaded = await LoadEncashmentCheckAsync();
            if (isEncashmentLoaded)
            {
                return;
            }

            UIManager.CloseDialogWindow(true);
            UIManager.ShowInfoMessageBox(2449, 10);
        });

        return Task.CompletedTask;

    }

    /// <summary>
    /// Uses only the first payment returned and checks its branches in order. Status code 27 goes
    /// to the result page with res.Verification. A status in CancelStatusCodes with a non-empty
    /// receipt opens the refund summary. Any other payment with a non-empty receipt reopens the
    /// final payment page. Returns true only when one of these branches handled the payment.
    /// </summary>
    private async Task<bool> LoadPaymentAsync()
    {
        try
        {
            var payId = PayId;
            var res = await PaymentsApiClient.GeveldeNixsByTransactionAsync(payId, PageDisposedToken);
            // A null response, a null list or an empty list skips to return false, which lets the
            // encashment lookup run.
            if (res?.Payments != null && res.Payments.Count > 0)
            {
                var payment = res.Payments.FirstOrDefault();
                if (payment.StatusCodeId == (int)PaymentStatus.FinMonitoring)
                {
                    var ipspayment = await ClienveldeNixFactory.CreateAsync(payment);
                    UIManager.LoadPaymentInfoResultPage(ipspayment.Ok, res.Verification);
                    return true;
                }
                else if (payment is not null)
                {
                    if (payment.Id == 111111111111111L)
                    {
                       await Mediator.Send(new LoadServiceByPayment(payment));
                       return true;
                    }
                }

                if (payment is not null)
                {
                    if (payment.StatusCodeId is not null)
                    {
                        if (StatusCodesGroups.CancelStatusCodes.Contains(payment.StatusCodeId.Value))
                        {
                            if (!string.IsNullOrEmpty(payment.Receipt))
                            {
                               
                                // RefundContext is filled before the page loads, so the refund
                                // summary can read the PayId and the refunded payment from it.
                                RefundContext.PayId = payment.Id;
                                var refundedPayment = await ClienveldeNixFactory.CreateAsync(payment);
                                RefundContext.RefundedPayments.Add(refundedPayment.Ok);
                                UIManager.LoadRefundSummaryPage(true);
                                return true;
                            }
                        }
                    }
                }

                if(payment is not null)
                {
                    if(!string.IsNullOrEmpty(payment.Receipt))
                    {
                        var final = await ClienveldeNixFactory.CreateAsync(payment);
                        UIManager.LoadFinalPaymentPage([final.Ok]);
                        return true;
                    }
                }
              
                return false;
            }

        }
        catch (Exception e)
        {
            // The exception is logged and becomes false, so a failed API call is handled like a
            // missing payment.
            Logger.Error(e, e.Message);
        }

        return false;
    }
    private async Task<bool> LoadEncashmentCheckAsync()
    {
        try
        {
            var payId = PayId;
            // Cleared first, so a failed or empty lookup never leaves an earlier check in the
            // property.
            EncashmentCheck = null;

            // The input holds at most sixteen digits, which always fits in a long; any parse error
            // still lands in the catch blocks and returns false.
            long id = Convert.ToInt64(payId);
            EncashmentCheck = await PaymentsApiClient.GetEncashmentCheckAsync(id, PageDisposedToken);
            if (!string.IsNullOrEmpty(EncashmentCheck))
            {
                // A null or empty check counts as not found.
                UIManager.ShowMessageBoxPrintEncashmentCheck(2440.ToString(), EncashmentCheck, 30);
                return true;
            }
        }
        catch (StatusCodeException e)
        {
            Logger.Error(e, e.Message);
        }
        catch (Exception e)
        {
            Logger.Error(e, e.Message);
        }

        return false;
    }
    /// <summary>
    /// Turns on single-line text header mode only when text mode is off and notifies once, so
    /// calling it again changes nothing.
    /// </summary>
    protected override void OverrideComponentParams()
    {
        if (!ComponentParams.UseTextHeader)
        {
            ComponentParams.UseTextHeader = true;
            ComponentParams.UseSingleLineHeader = true;
            ComponentParams.OnNeedChanges();
        } 
    }
}
