/*
 * Renders the cash-payment page for a basket of several queued services and reacts to the allow
 * and prohibit payment signals it overrides from MoneyReceivePage. On init and on load,
 * CheckChangeServiceBill decides whether the basket's last item must close after a single bill. If
 * so, InWaitClosePayments is set and the validation window is shown, and the next OnPaymentAllowed
 * completes the receive and loads the final page instead of enabling the pay button. Otherwise
 * OnPaymentAllowed, PaymentProhibited and UpdateButtonsState toggle the footer button flags and
 * ask for a rerender on the UI thread. The markup is built by hand in BuildRenderTree, which fills
 * the layout's named sections and a two-column body.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout.Headers;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.MoneyReceive.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Primitives.PaymentDetailsList;
using Galdelin.Kiosk.App.BlazorApp.Components.Primitives.PaySumRange;
using Galdelin.Kiosk.App.BlazorApp.Components.Primitives.SumDetails;
using Galdelin.Kiosk.App.BlazorApp.Helpers;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Common.Interfaces.Theme;
using Galdelin.Kiosk.CommonExtentions;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Galdelin.Kiosk.Data.BusinessObjects;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Model;
using Galdelin.Kiosk.Data.Repository.Payments;
using Galdelin.Kiosk.Interfaces.Providers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Sections;
using Microsoft.Extensions.Logging;
using Garvifen.BusinessObjects;
using System.Linq;
using System.Threading.Tasks;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.MoneyReceive.MultiplyServicesReceive.Cash
{
    /// <summary>
    /// The page is reached at this route and rendered inside MoneyReceivePageLayout, whose footer,
    /// header and info sections are filled by BuildRenderTree through SectionContent.
    /// </summary>
    [Route("/Receive/MultipleServices/Cash")]
    [Layout(typeof(MoneyReceivePageLayout))]
    public class MultiplyServicesReceive : MoneyReceivePage
    {
        /// <summary>
        /// Every element this page emits gets this as a valueless attribute, so the scoped
        /// stylesheet selectors match the hand-built markup.
        /// </summary>
        private const string CssScope = "b-04jaks29fd";

        [Inject]
        public BillAcceptInfosRepository BillAcceptInfosRepository { get; set; }
        [Inject]
        public IKioskPropertyProvider KioskPropertyProvider { get; set; }
        [Inject]
        public IPageThemeService PageThemeService { get; set; }
        #region Properties

        /// <summary>
        /// Read from the kiosk properties on every access and true when the key is absent, so a
        /// settings change applies at the next CheckChangeServiceBill call.
        /// </summary>
        private bool OnlyOneBillForChange => KioskPropertyProvider.GetBool(KioskPropertyKeys.OnlyOneBillForChange, true);
        /// <summary>
        /// Holds either the accepted bills joined with commas or a translated fallback text, and is
        /// shown in the right section.
        /// </summary>
        protected string AllowedDenominationsOfBanknotes { get; private set; }
        protected bool DiasbledBack { get; set; }
        protected bool DisabledMainMenu { get; set; }
        /// <summary>
        /// Starts true, so the pay button stays disabled until OnPaymentAllowed enables it.
        /// </summary>
        protected bool DisablePay { get; set; } = true;

        /// <summary>
        /// Stays null until DetailsDisplayer hands its pager back through PagingServiceChanged, and
        /// the paging buttons are only rendered after that.
        /// </summary>
        public PagingItems<ServiceItem>? PagingService { get; set; }

        #endregion
        #region LifeCycle
        /// <summary>
        /// InWaitClosePayments is set before the base initialization runs, so the single-bill mode
        /// is already active when the payment flow starts.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            try
            {
                InWaitClosePayments = CheckChangeServiceBill();
            }
            catch { }
                await PageThemeService.ClearBackgroundClass();
            var s = ClienveldeNix;
            // The banknote list is loaded before base initialization, so the first render already
            // has denomination text.
            await InitAllowedDenominationsOfBanknotes();
            await base.OnInitializedAsync();
        }
        /// <summary>
        /// The single-bill check runs again once the page is loaded, because the basket's last item
        /// and its variables decide the mode.
        /// </summary>
        protected override async Task OnLoadedAsync()
        {
            await base.OnLoadedAsync();


            if (CheckChangeServiceBill())
            {
                Logger.LogInformation("Платежі будуть закриті по умові OnlyOneBillForChange...");

                InWaitClosePayments = true;
                UIManager.ShowValidationWindow();

                // A bill may already sit in escrow when the page loads, and in that case
                // OnPaymentAllowed is called here at once to close the payments with that bill.
                if (PaymentsReceiver.Validator.CurrentState == global::Interfaces.CashValidator.Enums.ValidatorState.EscrowPosition)
                {
                    Logger.LogInformation("Купюра вже вкладена закриваємо платежі...");

                    OnPaymentAllowed();
                }
            }
        }
        #endregion
        #region Override

        /// <summary>
        /// A false value disables every footer button, including pay. A true value re-enables Home,
        /// and Back only when DisableBackButton is false, but it leaves DisablePay unchanged, so
        /// only OnPaymentAllowed can enable pay again.
        /// </summary>
        protected override void UpdateButtonsState(bool value)
        {
            DisabledMainMenu = !value;
            DiasbledBack = !value || DisableBackButton;

            if (!value)
            {
                DisablePay = !value;
            }

            InvokeOnUiAsync(StateHasChanged);
        }

        /// <summary>
        /// Three outcomes: in single-bill mode before Pay is clicked, it completes the receive and
        /// leaves for the receipt page; after a Pay click, it disables pay and clears IsPayClicked;
        /// otherwise it enables pay.
        /// </summary>
        protected override void OnPaymentAllowed()
        {
            var value = DisablePay;
            try
            {

                if (!IsPayClicked)
                {
                    // The condition is checked again here as well as the flag, so a basket that
                    // meets the single-bill rule closes even if InWaitClosePayments was not set.
                    if (InWaitClosePayments || CheckChangeServiceBill())
                    {
                        UIManager.ShowValidationWindow();
                        Logger.LogInformation("Переходимо на сторінку чека, по умові OnlyOneBillForChange.");
                        CompleteReceiveAndLoadFinalPage(false);
                        return;
                    }
                }


                // A signal that arrives after the customer pressed Pay keeps the button disabled
                // and consumes the click flag, so the same click is handled only once.
                if (IsPayClicked)
                {
                    DisablePay = true;
                    IsPayClicked = false;
                    return;
                }
                else
                {
                    DisablePay = false;
                }
            }
            finally
            {
                // The component rerenders only when DisablePay actually changed. For example, if
                // pay was already enabled and the else branch runs, no render is requested.
                if (value != DisablePay)
                {
                    InvokeOnUiAsync(StateHasChanged);
                }
            }
            // This is reached only on the path that enables pay, because both other branches
            // return first.
            Logger.LogInformation($"OnPaymentAllowed ({!DisablePay})");

        }

        /// <summary>
        /// When payment is not allowed, pay is disabled. In single-bill mode, the validation window
        /// opened earlier is also closed, so the screen is not left waiting.
        /// </summary>
        protected override void PaymentProhibited()
        {
            DisablePay = true;

            if (InWaitClosePayments)
            {
                UIManager.CloseDialogWindow();
            }
        }
        #endregion

        /// <summary>
        /// If the repository yields 50, 100 and 200, the text becomes "50, 100, 200". A null or
        /// empty result shows the translated fallback instead.
        /// </summary>
        private async Task InitAllowedDenominationsOfBanknotes()
        {
            var acceptedBills = BillAcceptInfosRepository.GetAcceptedBills();

            if (acceptedBills != null && acceptedBills.Any())
            {
                AllowedDenominationsOfBanknotes = string.Join(", ", acceptedBills);
            }
            else
            {
                AllowedDenominationsOfBanknotes = LanguageContext.Translate(2231);
            }

            StateHasChanged();
        }

        private Task OnStartVerificationClick()
        {

            return Task.CompletedTask;
        }

        private Task OnAddToPaymentCartClick()
        {
          
            return Task.CompletedTask;
        }

        /// <summary>
        /// Before opening the amount-entry page, the payment is paused and the validation window is
        /// shown, so bills are not taken while the customer types a sum.
        /// </summary>
        private Task OnEnterPaySumClick()
        {
            UIManager.ShowValidationWindow();
            ClienveldeNixsContext.PausePayment();
            UIManager.LoadEnterAmountPage(OnBackEnterAmount, OnNextEnterAmount, OnHomeEnterAmount, true, true, false);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Back and Next both return to this page by navigating back, and Home drops the flow by
        /// loading the default page.
        /// </summary>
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
            UIManager.NavigateBack();
            return Task.CompletedTask;
        }

        /// <summary>
        /// The null-forgiving access relies on the paging buttons being rendered only once
        /// PagingService is set.
        /// </summary>
        private Task PagingNext()
        {
            return PagingService!.NextCommand.Execute.InvokeAsync();
        }
        public Task PagingPrevious()
        {
            return PagingService!.PreviousCommand.Execute.InvokeAsync();
        }

        /// <summary>
        /// Returns false when there is no last item, or when the global variable
        /// InProcessIdentificationForChangeService exists. Otherwise it is true if the last item
        /// has OnlyOneBillForChange set to "1", or if it is a delivery item, the kiosk setting is
        /// on and its cash total exceeds PayMin.
        /// </summary>
        private bool CheckChangeServiceBill()
        {
            var result = false;
            var lastItem = ClienveldeNixsContext?.LastItem;
            if (lastItem != null)
            {
                if (!ClienveldeNixsContext!.GlobalVariables.HasVariable("InProcessIdentificationForChangeService"))
                {

                    // For example, a delivery item with PayMin 100 and TotalCashSum 200 qualifies,
                    // while one with TotalCashSum 100 does not, because the comparison is strict.
                    result = lastItem.HasVariable("OnlyOneBillForChange", "1") ||
                            (lastItem.IsDelivery && (OnlyOneBillForChange && lastItem.TotalCashSum > lastItem.PayMin));

                }
            }
            return result;
        }

        /// <summary>
        /// InWaitClosePayments is cleared on leaving the page, so a later visit starts in normal
        /// mode until the checks set it again.
        /// </summary>
        public override void Unloaded()
        {
            InWaitClosePayments = false;
            base.Unloaded();
        }

        #region Layout

        /// <summary>
        /// The four sections use sequences spaced by ten, because each AddSection call uses its own
        /// number plus the next two.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            AddSection(builder, 0, MoneyReceivePageLayout.FooterButtonsSection, RenderFooterButtons);
            AddSection(builder, 10, ServiceHeader.HeaderTextBlockSection, b => AddTranslate(b, 0, 2352, "ВНЕСІТЬ ГОТІВКУ"));
            AddSection(builder, 20, ServiceHeader.SubHeaderTextBlockSection, b => AddTranslate(b, 0, 2374, "Кошик платежів"));
            AddSection(builder, 30, MoneyReceivePageLayout.HeaderInfoBlockSection, RenderPaySumRange);

            // The body wrapper holds the left column with basket totals and paging, and the right
            // column with this payment's sums and the accepted banknotes.
            builder.OpenElement(40, "div");
            builder.AddAttribute(41, "class", "service-page-content-wrapper");
            builder.AddAttribute(42, CssScope);
            RenderLeftSection(builder);
            RenderRightSection(builder);
            builder.CloseElement();
        }

        /// <summary>
        /// Wraps a fragment in SectionContent for the given SectionId and uses three sequence
        /// numbers in a row, starting at the one given.
        /// </summary>
        private static void AddSection(RenderTreeBuilder builder, int sequence, object sectionId, RenderFragment content)
        {
            builder.OpenComponent<SectionContent>(sequence);
            builder.AddComponentParameter(sequence + 1, "SectionId", sectionId);
            builder.AddComponentParameter(sequence + 2, "ChildContent", content);
            builder.CloseComponent();
        }

        /// <summary>
        /// Uses up to five sequence numbers from the one given, so callers leave a gap of five
        /// before their next frame. CssClass and FormatParam are added only when given.
        /// </summary>
        private static void AddTranslate(RenderTreeBuilder builder, int sequence, int uid, string defaultValue, string? cssClass = null, object? formatParam = null)
        {
            builder.OpenComponent<Translate>(sequence);
            builder.AddComponentParameter(sequence + 1, "Uid", uid);
            builder.AddComponentParameter(sequence + 2, "DefaultValue", defaultValue);
            if (cssClass != null)
            {
                builder.AddComponentParameter(sequence + 3, "CssClass", cssClass);
            }
            if (formatParam != null)
            {
                builder.AddComponentParameter(sequence + 4, "FormatParam", formatParam);
            }
            builder.CloseComponent();
        }

        /// <summary>
        /// Each footer button takes its Disabled flag from the fields that UpdateButtonsState and
        /// the payment signals set. The pay label is formatted with CashSum as a currency value.
        /// </summary>
        private void RenderFooterButtons(RenderTreeBuilder builder)
        {
            builder.OpenComponent<BackButton>(0);
            builder.AddComponentParameter(1, "Disabled", DiasbledBack);
            builder.CloseComponent();

            builder.OpenComponent<HomeButton>(2);
            builder.AddComponentParameter(3, "Disabled", DisabledMainMenu);
            builder.CloseComponent();

            builder.OpenComponent<GreenSolidButton>(4);
            builder.AddComponentParameter(5, "CssClass", "font-size-32 btn-next-big-size");
            builder.AddComponentParameter(6, "Disabled", DisablePay);
            builder.AddComponentParameter(7, "OnClickAction", EventCallback.Factory.Create(this, OnPayClick));
            builder.AddComponentParameter(8, "ChildContent", (RenderFragment)(b => AddTranslate(b, 0, 2350, "СПЛАТИТИ {0:C} ₴", formatParam: CashSum)));
            builder.CloseComponent();
        }

        /// <summary>
        /// The limits shown are the grouped PayMin and PayMax of the whole basket, cast to nullable
        /// decimals.
        /// </summary>
        private void RenderPaySumRange(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PaySumRangeDisplay>(0);
            builder.AddComponentParameter(1, "PayMax", (decimal?)ClienveldeNixsContext.GroupedPayMax);
            builder.AddComponentParameter(2, "PayMin", (decimal?)ClienveldeNixsContext.GroupedPayMin);
            builder.CloseComponent();
        }

        private void RenderLeftSection(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "service-page-left-section");
            builder.AddAttribute(2, CssScope);

            // The left summary shows the grouped totals for the whole basket: the sum without
            // commission, the commission, and the sum with commission.
            builder.OpenComponent<PageSumDetailsDispalyer>(3);
            builder.AddComponentParameter(4, "Sum", ClienveldeNixsContext.GroupedTotalPaySumWithoutCommission);
            builder.AddComponentParameter(5, "CommissionSum", ClienveldeNixsContext.GroupedTotalCommSum);
            builder.AddComponentParameter(6, "TotalSum", ClienveldeNixsContext.GroupedTotalPaySumWithCommission);
            builder.CloseComponent();

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "stack-panel-vertical details-displayer-container");
            builder.AddAttribute(9, CssScope);

            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "details-displayer-info");
            builder.AddAttribute(12, CssScope);
            builder.AddMarkupContent(13, $"<div class=\"base-logo-image arrow-left-down-green-icon\" {CssScope}></div>");
            AddTranslate(builder, 14, 2378, "Натисніть на платіж, щоб подивитися деталі", "segoe-print truncate ");
            builder.CloseElement();

            // DetailsDisplayer pages the basket three items at a time and returns its pager
            // through the callback, which stores it in PagingService.
            builder.OpenComponent<DetailsDisplayer>(20);
            builder.AddComponentParameter(21, "CssClass", "details-host");
            builder.AddComponentParameter(22, "ItemsOnPage", 3);
            builder.AddComponentParameter(23, "PagingService", PagingService);
            builder.AddComponentParameter(24, "PagingServiceChanged",
                EventCallback.Factory.Create<PagingItems<ServiceItem>>(this, (PagingItems<ServiceItem> value) => PagingService = value));
            builder.CloseComponent();

            // The up and down buttons appear only when the pager says navigation is needed, and
            // each is disabled at its end of the list.
            if (PagingService != null && PagingService.ShowNavigationsButtons)
            {
                builder.OpenElement(30, "div");
                builder.AddAttribute(31, "class", "stack-panel-horizontal paging-btn-container");
                builder.AddAttribute(32, CssScope);

                builder.OpenComponent<MainButton>(33);
                builder.AddComponentParameter(34, "CssClass", "btn-base popup-paging-up-button btn-pupup-paging-up-image");
                builder.AddComponentParameter(35, "OnClickAction", EventCallback.Factory.Create(this, PagingPrevious));
                builder.AddComponentParameter(36, "Disabled", !PagingService.CanPrevious);
                builder.CloseComponent();

                builder.OpenComponent<MainButton>(37);
                builder.AddComponentParameter(38, "CssClass", "btn-base popup-paging-down-button btn-pupup-paging-down-image");
                builder.AddComponentParameter(39, "OnClickAction", EventCallback.Factory.Create(this, PagingNext));
                builder.AddComponentParameter(40, "Disabled", !PagingService.CanNext);
                builder.CloseComponent();

                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        private void RenderRightSection(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "service-page-right-section");
            builder.AddAttribute(2, CssScope);

            // Unlike the left column, this summary uses the page's own PaySum, CommissionSum and
            // CashSum, and CashSum matches the amount on the pay button.
            builder.OpenComponent<SumDetailsDisplayer>(3);
            builder.AddComponentParameter(4, "Sum", PaySum);
            builder.AddComponentParameter(5, "CommissionSum", CommissionSum);
            builder.AddComponentParameter(6, "TotalSum", CashSum);
            builder.CloseComponent();

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "stack-panel-horizontal cash-info-block");
            builder.AddAttribute(9, CssScope);

            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "denom-container");
            builder.AddAttribute(12, CssScope);
            AddTranslate(builder, 13, 2357, "Термінал приймає банкноти, грн:");

            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "denominations");
            builder.AddAttribute(22, CssScope);
            builder.OpenElement(23, "span");
            builder.AddAttribute(24, CssScope);
            // Shows the text set by InitAllowedDenominationsOfBanknotes.
            builder.AddContent(25, AllowedDenominationsOfBanknotes);
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();

            builder.AddMarkupContent(30, $"<div class=\"cash-in-gif\" {CssScope}></div>");
            builder.CloseElement();

            builder.AddMarkupContent(31, $"<div class=\"right-buttons-container\" {CssScope}></div>");
            builder.CloseElement();
        }

        #endregion
    }
}
