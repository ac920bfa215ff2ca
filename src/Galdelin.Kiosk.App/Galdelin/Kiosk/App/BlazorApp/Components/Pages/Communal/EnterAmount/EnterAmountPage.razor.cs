/*
 * Lets the customer enter a bill amount, keeps it in PayAmount, and recomputes the fee and the
 * total on every input change. An amount saved earlier on CommunalUtility is restored at
 * initialization and shown in the money input once the page has loaded. Saving writes the amount
 * back before navigating. The save button stays disabled until the amount falls within the summed
 * limits.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.MoneyInputs;
using Galdelin.Kiosk.App.BlazorApp.Components.Keyboards;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout.Headers;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Communal.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Communal.Base.Data;
using Galdelin.Kiosk.App.BlazorApp.Components.Primitives.CommissionGrid;
using Galdelin.Kiosk.App.BlazorApp.Components.Primitives.PaySumRange;
using Galdelin.Kiosk.App.BlazorApp.Components.Primitives.ServiceHeaderLogo;
using Galdelin.Kiosk.App.BlazorApp.Components.Primitives.SumDetails;
using Galdelin.Kiosk.App.BlazorApp.State.Interfaces.Inputs;
using Galdelin.Kiosk.App.BlazorApp.Services.Interfaces;
using Galdelin.Kiosk.Common.Communal;
using Galdelin.Kiosk.CommonExtentions;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Galdelin.Kiosk.CommonExtentions.Format;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Sections;
using Microsoft.Extensions.Configuration;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.Communal.EnterAmount;

[Layout(typeof(ServicePageLayout))]
[Route("/Communal/EnterAmountPage")]
public partial class EnterAmountPage : BaseCommunalPage
{
    /// <summary>
    /// Passed to both the money input and the number keyboard in the markup.
    /// </summary>
    [Inject] public IInputMediator InputMediator { get; set; }
    [Inject] private IVerificationManager VerificationManager { get; set; }
    
    protected override EnterAmountParams? Params => PageParamsBase as EnterAmountParams;
    
    protected bool AllowNullInput => Params?.AllowNullInput ?? false;
    protected decimal CashSum => PayAmount;

    /// <summary>
    /// Assigned through the markup's component reference, so it is only usable after rendering,
    /// which OnLoadedAsync relies on.
    /// </summary>
    protected UserMoneyInput? InputMoneyInput { get; set; } = null!;

    protected decimal PayAmount { get; set; } = 0;
    protected decimal CommissionByPaySum { get; set; } = 0;
    protected decimal PaySumWithCommission { get; set; } = 0;
    protected bool HasService => UtilityPayment is not null;
    /// <summary>
    /// Bound to the save button in the footer, so saving is blocked while the amount is outside the
    /// allowed range.
    /// </summary>
    protected override bool IsNextButtonDisabled => !CanValidate;

    public bool CanValidate
    {
        get
        {
            var entered = PayAmount;
            // Limits are summed over every client payment; a missing minimum counts as zero and a
            // missing maximum leaves the range without an upper limit.
            // Example: minimums of 10 and 5 with maximums of 1000 and none give a range from 15
            // upward, so 15 passes and 14.99 fails.
            var min = ClienveldeNixsContext.ClienveldeNixs.Sum(cs => cs.ServiceData.PayMin ?? 0);
            var max = ClienveldeNixsContext.ClienveldeNixs.Any(cs => cs.ServiceData.PayMax is null)
                ? decimal.MaxValue
                : ClienveldeNixsContext.ClienveldeNixs.Sum(cs => cs.ServiceData.PayMax ?? 0);
            return min <= entered && max >= entered;
        }
    }

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();

        // Restores an amount saved earlier; a null or non-positive value leaves PayAmount at 0.
        if (CommunalUtility?.PayAmount > 0)
        {
            PayAmount = CommunalUtility.PayAmount.GetValueOrDefault();
        }
    }

    protected override async Task OnLoadedAsync()
    {
        if (PayAmount > 0)
        {
            // Shows the restored amount in the input as a money string with trailing whitespace
            // removed, before the base loading step runs.
            await InputMoneyInput.SetContent(PayAmount.ToMoneyString().TrimEnd());
        }

        await base.OnLoadedAsync();
    }

    private async Task OnMoneyInputChanged(decimal args)
    {
        PayAmount = args;

        // Without a service, the commission is not recomputed and keeps its previous value.
        if (HasService)
        {
            CommissionByPaySum = UtilityPayment.GetCommissionByPaySum(PayAmount);
        }

        // Example: an amount of 100 with a commission of 2 gives a total of 102.
        PaySumWithCommission = CommissionByPaySum + PayAmount;
    }

    private void SaveInternal()
    {
        CommunalUtility.PayAmount = PayAmount;
        // Marks the utility for payment along with the saved amount.
        CommunalUtility.UtilityToPay = true;
    }
    
    private Task OnNext()
    {
        // Saving comes first so the page reached next sees the new amount.
        SaveInternal();
        // Any action supplied in Params is invoked with DefaultNext passed as the alternative.
        return (Params?.OnNextAction).InvokeNullable(DefaultNext);
    }

    private Task OnBack()
    {
        return (Params?.OnBackAction).InvokeNullable(DefaultBack);
    }

    private Task OnHome()
    {
        return (Params?.OnMainMenuAction).InvokeNullable(DefaultHome);
    }

    private Task DefaultNext()
    {
        return UIManager.LoadCommunallItemsListPage();
    }

    private Task DefaultBack()
    {
        return UIManager.LoadCommunallItemsListPage();
    }

    private Task DefaultHome()
    {
        // Navigation is started without awaiting, so the returned task is already complete.
        UIManager.LoadDefaultPage();
        return Task.CompletedTask;
    }

    private Task EditCounterClick()
    {
        // Opens the meter-reading page for the utility carried in Params. The button that calls
        // this is shown only when the utility has counters.
        return  UIManager.LoadCounterEditPage(Params.CommunalUtility);
    }
}
