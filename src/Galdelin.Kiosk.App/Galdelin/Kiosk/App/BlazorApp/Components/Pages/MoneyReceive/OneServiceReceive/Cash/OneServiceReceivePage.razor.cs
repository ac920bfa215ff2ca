/*
 * Renders the cash-payment screen for a single service and keeps its buttons in step with the
 * payment state. During initialization it clears the page background, decides whether the
 * exact-amount button may ever be enabled, and builds the accepted-banknote text. The base class
 * then drives the buttons through UpdateButtonsState, OnPaymentAllowed and
 * UpdateButtonsAfterStackingABill. A change to ClienveldeNix.VerificationPassed re-checks whether
 * verification can start. BuildRenderTree fills the layout's footer, header and info sections and
 * lays out the left and right content columns.
 */
#nullable disable
using Galdelin.Kiosk.App.BlazorApp.Components.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout.Headers;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.MoneyReceive.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Primitives.CommissionGrid;
using Galdelin.Kiosk.App.BlazorApp.Components.Primitives.PaySumRange;
using Galdelin.Kiosk.App.BlazorApp.Components.Primitives.PaymentDetails;
using Galdelin.Kiosk.App.BlazorApp.Components.Primitives.SumDetails;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Data.Repository.Payments;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Sections;
using Microsoft.Extensions.Logging;
using Serilog;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.MoneyReceive.OneServiceReceive.Cash;

[Layout(typeof(MoneyReceivePageLayout))]
[Route("/Receive/OneService/Cash")]
public class OneServiceReceivePage : MoneyReceivePage
{
    /// <summary>
    /// Scope attribute added to every element this page renders, so that its scoped CSS rules match
    /// them.
    /// </summary>
    private const string CssScope = "b-3mygogh1bi";

    [Inject]
    public BillAcceptInfosRepository BillAcceptInfosRepository { get; set; }
    [Inject]
    public Common.Interfaces.Theme.IPageThemeService PageThemeService { get; set; }

    protected string AllowedDenominationsOfBanknotes { get; private set; }
    /// <summary>
    /// Starts true, so Pay stays disabled until OnPaymentAllowed enables it.
    /// </summary>
    protected bool DisablePay { get; set; } = true;
    protected bool DisabledVerificationButton { get; set; }
    protected bool DiasbledMultiplyServices { get; set; }
    protected bool DiasbledEnterExactAmountButton { get; set; }
    protected bool DiasbledBack { get; set; }
    protected bool DisabledMainMenu { get; set; }
    /// <summary>
    /// Mirrors DiasbledMultiplyServices and is what the add-to-cart button reads.
    /// </summary>
    protected bool DiasbledMultiplyServicesValue => DiasbledMultiplyServices;
    /// <summary>
    /// Set once in OnInitializedAsync and read by UpdateButtonsState for the exact-amount button.
    /// </summary>
    private bool _allowSumEdit;

    protected override void OnInitialized()
    {
        base.OnInitialized();
        // Registers OnPaymentUpdated for ClienveldeNix's property changes, so a verification
        // result refreshes the verification button.
        Subscribe(ClienveldeNix, OnPaymentUpdated);
    }

    protected async override Task OnInitializedAsync()
    {
        await PageThemeService.ClearBackgroundClass();
        var payment = ClienveldeNix;
        // Reduces to "not a real fixed price, or a fixed price already entered". For example,
        // IsFixedPriceReal true with FixedPriceEntered false gives false, which keeps exact-amount
        // entry locked.
        _allowSumEdit = !payment.IsFixedPriceReal || (payment.IsFixedPriceReal && payment.FixedPriceEntered);

        await InitAllowedDenominationsOfBanknotes();

        // The base initialization runs last, so _allowSumEdit and the denomination text are
        // already set when it runs.
        await base.OnInitializedAsync();
    }

    protected override void UpdateButtonsState(bool value)
    {
        DisabledMainMenu = !value;

        var noMultiplyService = ClienveldeNix.IsRecommendedPrice;
        // Enabled only when value is true and the payment is not a recommended price. For example,
        // value true and IsRecommendedPrice false gives false, so the cart button is enabled.
        DiasbledMultiplyServices = !(!noMultiplyService && value);

        // Exact-amount entry also follows the cart button, so it is disabled whenever that button
        // is disabled.
        DiasbledEnterExactAmountButton = !_allowSumEdit || DiasbledMultiplyServices;

        DiasbledBack = !value || DisableBackButton;

        // Only disables Pay here. When value is true, DisablePay is left for OnPaymentAllowed to
        // decide.
        if (!value)
        {
            DisablePay = !value;
        }

        // The verification button needs both the general enable flag and
        // ClienveldeNixsContext.CanBeVerified.
        DisabledVerificationButton = !value || !ClienveldeNixsContext.CanBeVerified;

        InvokeOnUiAsync(StateHasChanged);
    }

    protected override void OnPaymentAllowed()
    {
        // Previous state is kept so that the finally block re-renders only when DisablePay
        // actually changed.
        var lastStatus = DisablePay;
        try
        {
            // A pending pay click is consumed here: the flag is reset and Pay stays disabled.
            if (IsPayClicked)
            {
                DisablePay = true;
                IsPayClicked = false;
                return;
            }

            if (ClienveldeNix.IsFixedPrice)
            {
                // Pay is enabled if the payment is paid, partially paid or allows partial payment.
                // For example, IsPaid false, IsPartialPaid false and AllowPartialPay true gives
                // false, so Pay is enabled.
                DisablePay = !ClienveldeNix.IsPaid && !ClienveldeNix.IsPartialPaid && !ClienveldeNix.AllowPartialPay;
                return;
            }
            else
            {
                DisablePay = false;
            }
        }
        finally
        {
            if (lastStatus != DisablePay)
            {
                InvokeOnUiAsync(StateHasChanged);
            }
        }

        // Reached only on the non-fixed-price path, because both earlier branches return first.
        Logger.LogInformation($"OnPaymentAllowed ({!DisablePay})");
    }

    protected override void UpdateButtonsAfterStackingABill()
    {
        // Unlike UpdateButtonsState, this ignores the general enable flag and looks only at
        // CanBeVerified.
        DisabledVerificationButton = !ClienveldeNixsContext.CanBeVerified;
        
        
        InvokeOnUiAsync(StateHasChanged);
    }
    
    private void OnPaymentUpdated(INotifyPropertyChanged changed, PropertyChangedEventArgs args)
    {
        // Other property changes on the payment are ignored here.
        if (args.PropertyName == nameof(ClienveldeNix.VerificationPassed))
        {
            UpdateButtonsAfterStackingABill();
        }
    }

    private async Task InitAllowedDenominationsOfBanknotes()
    {
        var accepted = BillAcceptInfosRepository.GetAcceptedBills();

        // Joins the accepted bills with ", ", so three values come out as "a, b, c". A null or
        // empty result falls back to the translated text with id 2231.
        if (accepted != null && accepted.Any())
        {
            AllowedDenominationsOfBanknotes = string.Join(", ", accepted);
        }
        else
        {
            AllowedDenominationsOfBanknotes = LanguageContext.Translate(2231);
        }

        // Re-renders because this runs during async initialization, after the first render may
        // already have happened.
        StateHasChanged();
    }

    private Task OnAddToPaymentCartClick()
    {
        UIManager.LoadMultipleServicesPage();

        return Task.CompletedTask;
    }

    private Task OnEnterPaySumClick()
    {
        UIManager.ShowValidationWindow();
        // The payment is paused before navigating away, after the validation window is shown. The
        // exact-amount page then opens with back, next and home callbacks.
        ClienveldeNixsContext.PausePayment();
        UIManager.LoadEnterAmountPage(OnBackEnterAmount, OnNextEnterAmount, OnHomeEnterAmount, true, true);

        return Task.CompletedTask;
    }
    
    private Task OnBackEnterAmount()
    {
        UIManager.NavigateBack();

        return Task.CompletedTask;
    }
    
    private Task OnHomeEnterAmount()
    {
        UIManager.LoadDefaultPage();

        return Task.CompletedTask;
    }
    
    private Task OnNextEnterAmount()
    {
        // Confirming the amount returns to the previous page, just as Back does.
        UIManager.NavigateBack();
        

        return Task.CompletedTask;
    }

    /// <summary>
    /// Sequence numbers are fixed literals, so the diffing stays stable. AddTranslation uses three
    /// consecutive numbers, which explains gaps such as 22 to 25 and 59 to 62.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Footer buttons
        builder.OpenComponent<SectionContent>(0);
        // SectionContent places these buttons into the layout's footer section instead of the page
        // body.
        builder.AddComponentParameter(1, "SectionId", MoneyReceivePageLayout.FooterButtonsSection);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(footer =>
        {
            footer.OpenComponent<BackButton>(3);
            footer.AddComponentParameter(4, "Disabled", DiasbledBack);
            footer.CloseComponent();
            footer.AddMarkupContent(5, "\n    ");
            footer.OpenComponent<HomeButton>(6);
            footer.AddComponentParameter(7, "Disabled", DisabledMainMenu);
            footer.CloseComponent();
            footer.AddMarkupContent(8, "\n    ");
            footer.OpenComponent<GreenSolidButton>(9);
            footer.AddComponentParameter(10, "CssClass", "font-size-32 btn-next-big-size");
            footer.AddComponentParameter(11, "Disabled", DisablePay);
            // OnPayClick is handled in the base class. The label formats CashSum into the
            // translated text with id 2350.
            footer.AddComponentParameter(12, "OnClickAction", EventCallback.Factory.Create(this, OnPayClick));
            footer.AddAttribute(13, "ChildContent", (RenderFragment)(payContent =>
            {
                payContent.OpenComponent<Translate>(14);
                payContent.AddComponentParameter(15, "Uid", 2350);
                payContent.AddComponentParameter(16, "DefaultValue", "СПЛАТИТИ {0:C} ₴");
                payContent.AddComponentParameter(17, "FormatParam", CashSum);
                payContent.CloseComponent();
            }));
            footer.CloseComponent();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(18, "\n\n");

        // Header text
        builder.OpenComponent<SectionContent>(19);
        builder.AddComponentParameter(20, "SectionId", ServiceHeader.HeaderTextBlockSection);
        builder.AddAttribute(21, "ChildContent", (RenderFragment)(header => AddTranslation(header, 22, 2352, "ВНЕСІТЬ ГОТІВКУ")));
        builder.CloseComponent();
        builder.AddMarkupContent(25, "\n\n");

        // Header info block
        builder.OpenComponent<SectionContent>(26);
        builder.AddComponentParameter(27, "SectionId", MoneyReceivePageLayout.HeaderInfoBlockSection);
        builder.AddAttribute(28, "ChildContent", (RenderFragment)(info =>
        {
            info.OpenComponent<PaySumRangeDisplay>(29);
            info.CloseComponent();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(30, "\n\n");

        builder.OpenElement(31, "div");
        builder.AddAttribute(32, "class", "service-page-content-wrapper");
        builder.AddAttribute(33, CssScope);

        // Left section
        builder.OpenElement(34, "div");
        builder.AddAttribute(35, "class", "service-page-left-section");
        builder.AddAttribute(36, CssScope);
        // A null ClienveldeNix counts as not fixed price, so this block is skipped and the
        // CommissionDisplayer below is shown instead.
        if (ClienveldeNix?.IsFixedPrice ?? false)
        {
            builder.OpenComponent<PageSumDetailsDispalyer>(37);
            // A missing user input is shown as the default value, zero.
            builder.AddComponentParameter(38, "Sum", ClienveldeNix.UserMoneyInput.GetValueOrDefault());
            builder.AddComponentParameter(39, "CommissionSum", ClienveldeNix.CommissionByPaySum);
            builder.AddComponentParameter(40, "TotalSum", ClienveldeNix.PaySumWithCommission);
            builder.AddComponentParameter(41, "AmountAlert", ClienveldeNix.AmountAlert);
            builder.CloseComponent();
        }
        builder.OpenComponent<PaymentDetailsDisplayer>(42);
        builder.CloseComponent();
        // Mutually exclusive with the fixed-price details above, so exactly one of the two blocks
        // renders.
        if (ClienveldeNix?.IsFixedPrice != true)
        {
            builder.OpenComponent<CommissionDisplayer>(43);
            builder.CloseComponent();
        }
        builder.CloseElement();
        builder.AddMarkupContent(44, "\n    ");

        // Right section
        builder.OpenElement(45, "div");
        builder.AddAttribute(46, "class", "service-page-right-section");
        builder.AddAttribute(47, CssScope);
        builder.OpenComponent<SumDetailsDisplayer>(48);
        // The right column always shows PaySum, CommissionSum and CashSum, whichever price type
        // applies.
        builder.AddComponentParameter(49, "Sum", PaySum);
        builder.AddComponentParameter(50, "CommissionSum", CommissionSum);
        builder.AddComponentParameter(51, "TotalSum", CashSum);
        builder.CloseComponent();
        builder.AddMarkupContent(52, "\n        ");

        builder.OpenElement(53, "div");
        builder.AddAttribute(54, "class", "stack-panel-horizontal cash-info-block");
        builder.AddAttribute(55, CssScope);
        builder.OpenElement(56, "div");
        builder.AddAttribute(57, "class", "denom-container");
        builder.AddAttribute(58, CssScope);
        AddTranslation(builder, 59, 2357, "Термінал приймає банкноти, грн:");
        builder.AddMarkupContent(62, "\n                ");
        builder.OpenElement(63, "div");
        builder.AddAttribute(64, "class", "denominations");
        builder.AddAttribute(65, CssScope);
        builder.OpenElement(66, "span");
        builder.AddAttribute(67, CssScope);
        // Shows either the joined bill list or the fallback text from
        // InitAllowedDenominationsOfBanknotes.
        builder.AddContent(68, AllowedDenominationsOfBanknotes);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        // Raw markup does not get the scope attribute automatically, so CssScope is concatenated
        // into the tag.
        builder.AddMarkupContent(69, "\n            <div class=\"cash-in-gif\" " + CssScope + "></div>");
        builder.CloseElement();
        builder.AddMarkupContent(70, "\n        ");

        builder.OpenElement(71, "div");
        builder.AddAttribute(72, "class", "right-buttons-container");
        builder.AddAttribute(73, CssScope);
        builder.OpenComponent<StartVerificationButton>(74);
        builder.AddComponentParameter(75, "CssClass", "margin-left-0");
        // DisabledVerificationButton is updated by both UpdateButtonsState and
        // UpdateButtonsAfterStackingABill.
        builder.AddComponentParameter(76, "Disabled", DisabledVerificationButton);
        builder.CloseComponent();
        builder.AddMarkupContent(77, "\n            ");

        builder.OpenComponent<MainButton>(78);
        builder.AddComponentParameter(79, "CssClass", "font-size-28 btn-base btn-page-size btn-secondary-1-solid btn-next-big-size btn-right-image margin-left-0 btn-right-image-koshik");
        builder.AddComponentParameter(80, "Disabled", DiasbledMultiplyServicesValue);
        builder.AddComponentParameter(81, "OnClickAction", EventCallback.Factory.Create(this, OnAddToPaymentCartClick));
        builder.AddAttribute(82, "ChildContent", (RenderFragment)(cartContent => AddTranslation(cartContent, 83, 2359, "ДОДАТИ ПЛАТІЖ У КОШИК")));
        builder.CloseComponent();
        builder.AddMarkupContent(86, "\n            ");

        builder.OpenComponent<MainButton>(87);
        builder.AddComponentParameter(88, "CssClass", "font-size-28 btn-base btn-page-size btn-next-big-size btn-accent-0 btn-right-image margin-left-0 btn-right-enter-exact-amount-image");
        builder.AddComponentParameter(89, "Disabled", DiasbledEnterExactAmountButton);
        builder.AddComponentParameter(90, "OnClickAction", EventCallback.Factory.Create(this, OnEnterPaySumClick));
        builder.AddAttribute(91, "ChildContent", (RenderFragment)(amountContent => AddTranslation(amountContent, 92, 2626, "ВКАЗАТИ ТОЧНУ СУМУ")));
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Emits a Translate component with an id and a default text, using sequence, sequence + 1 and
    /// sequence + 2. Callers must leave those three numbers free.
    /// </summary>
    private static void AddTranslation(RenderTreeBuilder builder, int sequence, int uid, string defaultValue)
    {
        builder.OpenComponent<Translate>(sequence);
        builder.AddComponentParameter(sequence + 1, "Uid", uid);
        builder.AddComponentParameter(sequence + 2, "DefaultValue", defaultValue);
        builder.CloseComponent();
    }
}
