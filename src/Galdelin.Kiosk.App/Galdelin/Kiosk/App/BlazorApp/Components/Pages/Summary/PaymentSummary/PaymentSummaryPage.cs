/*
 * Backs the payment summary page: it takes the payments either from the page parameters or from
 * the client payments context and works out once, on initialisation, the flags and ids that the
 * markup reads. These include button states, the header text Uid and colour, the main payment id
 * and the last service id. OnInitializedAsync must run before rendering, because the markup binds
 * to these values. The click handlers then hand work to UIManager popups, PaymentsReceiver
 * printing or a MediatR command, and all of them use MainPayId or Payments.
 */
#nullable enable
using System.ComponentModel;
using Interfaces.UI;
using MediatR;
using Microsoft.AspNetCore.Components;
using Garvifen.BusinessObjects.Ad;
using Galdelin.Kiosk.App.BlazorApp.Helpers;
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.App.BlazorApp.Components.Primitives.Ads;
using Galdelin.Kiosk.App.BlazorApp.Components.Primitives.Receipt;
using Galdelin.Kiosk.App.MediatR.Commands;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Galdelin.Kiosk.Common;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Utilities.ExtensionHelpers;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.Summary.PaymentSummary;

[Layout(typeof(PaymentSummaryPageLayout))]
[Route("/Summary/PaymentSummary")]
public partial class PaymentSummaryPage : PageBase
{
    [Inject] 
    public IPaymentsReceiver PaymentsReceiver { get; set; } = null!;
    
    [Inject] 
    private IClienveldeNixsContext PaymentsContext { get; set; } = null!;
    
    private BindingList<IClienveldeNix>? _payments;

    public bool DisabledPrintBtn { get; private set; } = false;
    public bool DisabledPersonalArea => true;
    public bool DisabledRefund { get; private set; } = false;
    public bool DisabledPayAgain { get; private set; } = true;

    protected PaymentSummaryPageParams? Params => PageParamsBase as PaymentSummaryPageParams;
    protected bool IsPayInfo => Params?.Payments != null;
    protected bool IsWaitForMoneyStatus { get; set; }
    protected bool IsPaymentSuccess { get; set; }

    protected PaymentStatus PaymentStatus { get; set; }
    protected long MainPayId { get; set; }

    /// <summary>
    /// The list of payments from the parameters wins; the client payments context is used only when
    /// Payments is null.
    /// </summary>
    private IList<IClienveldeNix> PaymentsList => Payments ?? ClienveldeNixsContext.ClienveldeNixs;

    /// <summary>
    /// Built lazily and cached. It stays null while the parameters are missing or hold no payments,
    /// and once built it is never rebuilt.
    /// </summary>
    protected BindingList<IClienveldeNix>? Payments
    {
        get
        {
            if (_payments != null)
            {
                return _payments;
            }

            if (Params != null && Params.Payments != null && Params.Payments.Count > 0)
            {
                _payments = new BindingList<IClienveldeNix>(Params.Payments);
            }

            return _payments;
        }
    }
    protected override Task OnInitializedAsync()
    {
        // Printing stays enabled only if at least one payment has a receipt that is allowed to
        // print and is not empty.
        DisabledPrintBtn = !PaymentsList.Any(x => x?.Receipt?.AllowPrint == true && !string.IsNullOrEmpty(x?.Receipt?.Receipt));
        IsWaitForMoneyStatus = PaymentsList.Any(x => x.Status.HasValue && x.Status.Value == PaymentStatus.WaitForMoney);
        PaymentStatus = PaymentsHelper.GeveldeNixStatus(PaymentsList);
        // A payment with no status counts as successful. A single status in
        // UnsuccessfulStatusCodes marks the whole summary as unsuccessful.
        IsPaymentSuccess = PaymentsList.All(o => !o.Status.HasValue || !PaymentsHelper.UnsuccessfulStatusCodes.Contains(o.Status.Value));
        // Prefers the payment with no parent. For example, with [id 2 whose parent is 1, id 1 with
        // no parent] the result is 1. If every payment has a parent, the first payment's id is
        // used.
        MainPayId = PaymentsList.FirstOrDefault(p => p.ParentPayID is null)?.PaymentId ?? PaymentsList.First().PaymentId; 
        // Pay-again is disabled only when the first payment has ServiceId 0. Otherwise, including
        // when Payments has no items, the flag is left false.
        DisabledPayAgain = Payments.HasItems() && Payments.FirstOrDefault().ServiceId == 0;
        // A refund needs payments passed through the parameters, and the first payment must allow
        // a refund.
        DisabledRefund = !IsPayInfo || !(PaymentsList?.FirstOrDefault().AllowRefund ?? false);
        // Takes the last payment with a positive ServiceId. The same value feeds the ad popup and
        // the AdBanner in the markup.
        LastServiceId = PaymentsList.LastOrDefault(x => x?.ServiceId > 0)?.ServiceId;
        return base.OnInitializedAsync();
    }

    protected int? LastServiceId { get; private set; }

    protected override async Task OnPageReadyAsync()
    {
        await base.OnPageReadyAsync();
        UIManager.ShowAdvertisementPopup(AdPlace.ServiceResultPage, 5, LastServiceId);
    }

    protected override void OverrideComponentParams()
    {
        ComponentParams.UseSingleLineHeader = true;
        // OnNeedChanges is called after the header flag is set, so the change is applied before
        // the base override runs.
        ComponentParams.OnNeedChanges();
        base.OverrideComponentParams();
    }

    public override Task<bool> PaymentsReceiverStateError()
    {
        return Task.FromResult(true);
    }

    public async Task OnPrintCheck()
    {
        // The button is disabled and the page re-rendered before printing starts, so repeated taps
        // do nothing. The flag is not set back to false on this page.
        DisabledPrintBtn = true;
        StateHasChanged();

        // Printing runs on a background task, so this handler returns before the printing has
        // finished.
        Task.Run(async () =>
        {
            try
            {
                var checks = PaymentsList
                    .Where(x => x.Receipt?.AllowPrint == true && !string.IsNullOrEmpty(x.Receipt?.Receipt))
                    .Select(x => x.Receipt?.Receipt)
                    .ToList();

                // An empty receipt list shows the same popup as a failed print.
                if (checks.Any())
                {
                    await PaymentsReceiver.PrintChecksAsync(checks, PageDisposedToken);
                }
                else
                {
                    UIManager.ShowPrintNotImpossiblePopup(30);
                }
            }
            catch (Exception e)
            {
                Logger.Error(e);
                UIManager.ShowPrintNotImpossiblePopup(30);
            }
        });
    }

    public Task OnSendSendEmailReceiptClick()
    {
        UIManager.ShowSendEmailReceiptPopup(MainPayId, 60);
        return Task.CompletedTask;
    }
    
    public Task OnSaveReceiptClick()
    {
        UIManager.ShowSaveReceiptPopup(MainPayId, null, 60);
        return Task.CompletedTask;
    }
    
    public Task OnLoginClick()
    {
        return Task.CompletedTask;
    }
    
    /// <summary>
    /// Sends LoadServiceByPayment for the first payment through MediatR. When there are no payments
    /// it does nothing.
    /// </summary>
    private async Task OnPayAgainClick()
    {
        if (!Payments.HasItems())
        {
            return;
        }

        IClienveldeNix payment = Payments.FirstOrDefault();
        await Mediator.Send(new LoadServiceByPayment(payment));
    }
    
    private Task RefundPayment()
    {
        UIManager.ShowAreYouSureYouWantARefundPopup(MainPayId, 45);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Returns the translation Uid for the header. Waiting for money takes priority over success,
    /// which takes priority over the fallback.
    /// </summary>
    protected int GetPatStatusHeaderUid()
    {
        if (IsWaitForMoneyStatus)
        {
            return 2389;
        }
        
        if (IsPaymentSuccess)
        {
            return 1709;
        }

        return 1330;
    }

    protected string GetPatStatusHeaderColor()
    {
        PaymentStatus[] errorStatuses = new[]
        {
            PaymentStatus.Done,
        };

        if (errorStatuses.Contains(PaymentStatus))
        {
            return "ok-header-color";
        }

        return "error-header-color";
    }
}
