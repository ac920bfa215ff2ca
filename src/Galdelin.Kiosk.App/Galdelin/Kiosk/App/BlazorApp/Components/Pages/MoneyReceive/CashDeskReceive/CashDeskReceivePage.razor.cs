/*
 * Runs the cash-desk payment screen, where the customer feeds banknotes into the bill acceptor
 * until the payment's required sum is covered. After loading, it subscribes to the payment
 * receiver's busy, idle and state events. Busy and idle toggle the jam notice and the cancel
 * button, and an error state with no money in opens the cash-desk error page once. When the
 * payment reports paid, OnPaymentAllowed closes it automatically. A customer cancel goes through a
 * confirmation popup, while timeouts and the "still here?" prompt share the same cancel path.
 * Unloading unsubscribes and, if the page was disposed, clears the payments context unless an
 * unclosed payment already holds money.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout.Headers;
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.CashDeskCancelConfirm;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.MoneyReceive.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Primitives.PaymentDetails;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Galdelin.Kiosk.CommonExtentions.Format;
using Galdelin.Kiosk.Data.Repository.Payments;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Sections;
using Microsoft.Extensions.Logging;
using Interfaces.CashValidator.Enums;
using Interfaces.PaymentReceiver.Event;
using Garvifen.BusinessObjects.PR;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Galdelin.Kiosk.Common.Interfaces.Theme;
using Interfaces.UI;
using Task = System.Threading.Tasks.Task;


namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.MoneyReceive.CashDeskReceive
{
    [Layout(typeof(MoneyReceivePageLayout))]
    [Route("/Receive/CashDesk")]
    public class CashDeskReceivePage : MoneyReceivePage
    {
        /// <summary>
        /// The open cancel-confirmation model, kept so CloseCancelConfirm can dismiss it when the
        /// acceptor goes busy, the payment completes or the page unloads; null means no popup is
        /// open.
        /// </summary>
        private CashDeskCancelConfirmPopupModel _cancelConfirm;
        /// <summary>
        /// A 0/1 flag swapped with Interlocked so that PaymentsReceiverStateError and
        /// OnReceiverStateChanged, which can both see the same error, start
        /// ShowErrorPageWithoutCashAsync only once.
        /// </summary>
        private int _errorPageRequested;

        [Inject]
        public BillAcceptInfosRepository BillAcceptInfosRepository { get; set; }

        [Inject] public IPageThemeService PageThemeService { get; set; }

        public override int Timeout => 60;
        protected bool DisabledBack { get; set; }
        protected bool DisabledMainMenu { get; set; }
        protected bool DisabledCancel { get; set; }
        protected string AllowedDenominationsOfBanknotes { get; private set; } = string.Empty;

        /// <summary>Сума до внесення — гроші каси вносяться прямо у купюроприймач.</summary>
        protected decimal RequiredSum => ClienveldeNix?.UserMoneyInput ?? 0.00m;
        /// <summary>Зараховано на платіж — не більше суми до внесення.</summary>
        protected decimal CreditedSum => Math.Min(CashSum, RequiredSum);
        /// <summary>Залишилось внести — не менше нуля.</summary>
        protected decimal LeftSum => Math.Max(0.00m, RequiredSum - CashSum);
        /// <summary>
        /// Decides which footer button BuildFooterButtons shows: "cancel payment" once any money is
        /// in, "back" before that.
        /// </summary>
        protected bool HasCash => CashSum > 0;

        protected override async System.Threading.Tasks.Task OnInitializedAsync()
        {
            await PageThemeService.ClearBackgroundClass();

            InitAllowedDenominationsOfBanknotes();
            await base.OnInitializedAsync();
        }

        /// <summary>
        /// The back button stays disabled when the base page sets DisableBackButton, even if value
        /// is true; StateHasChanged is marshalled to the UI thread because this can be called from
        /// device events.
        /// </summary>
        protected override void UpdateButtonsState(bool value)
        {
            DisabledMainMenu = !value;
            DisabledBack = !value || DisableBackButton;
            InvokeOnUiAsync(StateHasChanged);
        }

        /// <summary>
        /// The IsPayClicked guard keeps a second bill event from starting a second completion; the
        /// confirmation popup is closed first so the customer cannot confirm a cancel on a payment
        /// that is already being closed.
        /// </summary>
        protected override void OnPaymentAllowed()
        {
            // Гроші каси вносяться прямо у купюроприймач — платіж закривається, щойно їх вистачило.
            if(IsPayClicked) return;
            if(ClienveldeNix?.IsPaid ?? false)
            {
                Logger.LogInformation("Платіж каси оплачено (внесено {Cash} з {Required}): закриваємо автоматично",
                    CashSum, RequiredSum);
                CloseCancelConfirm();
                PayClickInternal();
            }
        }

        /// <summary>
        /// Only re-renders, so the deposited, credited and remaining sums pick up the new CashSum
        /// after each stacked bill.
        /// </summary>
        protected override void UpdateButtonsAfterStackingABill()
        {
            InvokeOnUiAsync(StateHasChanged);
        }

        protected override async Task OnLoadedAsync()
        {
            await base.OnLoadedAsync();
            // These handlers are removed again in OnUnloaded; subscribing only after base loading
            // means device events never reach a half-initialised page.
            PaymentsReceiver.ValidatorBusy += OnValidatorBusy;
            PaymentsReceiver.ValidatorIdle += OnValidatorIdle;
            PaymentsReceiver.StateChanged += OnReceiverStateChanged;
        }

        /// <summary>
        /// The order matters: handlers are removed first so no device event can reopen a popup
        /// during teardown, then any open cancel confirmation is closed.
        /// </summary>
        public override void OnUnloaded()
        {
            PaymentsReceiver.ValidatorBusy -= OnValidatorBusy;
            PaymentsReceiver.ValidatorIdle -= OnValidatorIdle;
            PaymentsReceiver.StateChanged -= OnReceiverStateChanged;
            CloseCancelConfirm();
            // Read before base.OnUnloaded runs, so the clean-up decision reflects the page's state
            // on entry rather than anything the base teardown changes.
            var pageDisposed = PageDisposedToken.IsCancellationRequested;
            base.OnUnloaded();
            // OnUnloaded returns void, so the async clean-up is run to completion synchronously
            // here.
            if(pageDisposed) TaskHelper.RunSync(ClearAfterConnectionLostAsync);
        }

        /// <summary>
        /// Втрата зв'язку зі сторінкою (редирект на сервісне меню тощо): очищаємо сторінку.
        /// Якщо на цей момент платіж каси має внесені гроші, — не очищаємо, щоб
        /// можна було повернутися і завершити платіж.
        /// </summary>
        private async Task ClearAfterConnectionLostAsync()
        {
            try
            {
                var payments = ClienveldeNixsContext.ClienveldeNixs;
                // A context already in its default state has nothing to clear.
                if(ClienveldeNixsContext.IsDefaultState) return;

                // A payment with a PaymentDate that is still not closed is treated as holding
                // money; leaving the context intact lets the customer come back and finish it.
                if(payments is not null
                    && payments.Any(p => p.PaymentDate.HasValue && !p.IsClosed))
                {
                    Logger.LogWarning("Втрата зєднання: платіж каси з грошима не закрито, контекст не очищаємо");
                    return;
                }

                await ClienveldeNixsContext.ClearAsync(CancellationToken.None);
            }
            catch(Exception e)
            {
                // Failures are only logged, because this runs inside unloading and must not throw
                // out of OnUnloaded.
                Logger.LogError(e, "Не вдалося очистити платежі каси після втрати зєднання");
            }
        }

        protected bool ShowJamNotice { get; private set; }

        /// <summary>
        /// Any busy period first closes the cancel popup and disables cancel, so a cancel cannot
        /// run while a bill is moving.
        /// </summary>
        private void OnValidatorBusy(object sender, EventArgs e)
        {
            CloseCancelConfirm();
            var state = PaymentsReceiver.Validator?.CurrentState;
            // Only BillFailure and BillJammed show the jam notice; other busy states just disable
            // cancel.
            ShowJamNotice = state == ValidatorState.BillFailure || state == ValidatorState.BillJammed;
            if(ShowJamNotice)
            {
                Logger.LogInformation("Зажовка купюри: перезапускаємо таймер сторінки каси");
                // The page timer is restarted so a customer waiting for staff to clear the jam is
                // not timed out right away.
                UIManager.StartTimer();
            }
            SetCancelDisabled(true);
        }

        private void OnValidatorIdle(object sender, EventArgs e)
        {
            // The timer is restarted again when the jam clears, giving the customer a full period
            // to carry on.
            if(ShowJamNotice)
                UIManager.StartTimer();
            ShowJamNotice = false;
            SetCancelDisabled(false);
        }

        private void SetCancelDisabled(bool value)
        {
            DisabledCancel = value;
            InvokeOnUiAsync(StateHasChanged);
        }

        protected Task OnCancelPaymentClick()
        {
            // Ignored while the payment is finishing or the acceptor is busy, so the popup never
            // opens over a completion or a moving bill.
            if(IsPayClicked || InCompleteReceive || DisabledCancel) return Task.CompletedTask;
            Logger.LogInformation("Клієнт натиснув «Скасувати платіж» каси. Внесено: {Cash}", CashSum);
            _cancelConfirm = new CashDeskCancelConfirmPopupModel
            {
                OnOk = EventCallback.Factory.Create(this, OnCancelConfirmedAsync),
                OnReject = EventCallback.Factory.Create(this, OnCancelRejected),
                OnTimeout = EventCallback.Factory.Create(this, () => _cancelConfirm = null)
            };
            UIManager.ShowMessageBox<CashDeskCancelConfirmPopupModel>(
                typeof(CashDeskCancelConfirmPopup),
                _cancelConfirm);
            return Task.CompletedTask;
        }

        private async Task OnCancelConfirmedAsync()
        {
            _cancelConfirm = null;
            // The acceptor may have gone busy while the popup was open, so the busy flag is
            // checked again before cancelling.
            if(DisabledCancel)
            {
                Logger.LogInformation("Скасування платежу каси пропущено: купюроприймач зайнятий");
                return;
            }
            await OnCancelClick();
        }

        private void OnCancelRejected()
        {
            _cancelConfirm = null;
            Logger.LogInformation("Клієнт продовжив внесення готівки на касі");
            // Declining the cancel restarts the page timer so the customer gets a full period to
            // keep depositing.
            UIManager.StartTimer();
        }

        private void CloseCancelConfirm()
        {
            // The field is nulled before closing, so repeated calls from busy events, payment
            // completion and unloading close the popup at most once.
            var popup = _cancelConfirm;
            if(popup is null) return;
            _cancelConfirm = null;
            InvokeOnUiAsync(() => UIManager.CloseDialogWindow(popup));
        }

        protected async Task OnCancelClick()
        {
            if(IsPayClicked || InCompleteReceive)
            {
                Logger.LogInformation("Скасування платежу каси пропущено: платіж уже закривається");
                return;
            }
            // Cancel is disabled before the async cancel starts, which blocks a second click from
            // starting another cancel.
            SetCancelDisabled(true);
            // Captured before CancelPaymentAsync clears the payments context; both the page's
            // CashSum and the context's PaidCash are checked, and either being above zero counts
            // as cash.
            var hadCash = CashSum > 0 || ClienveldeNixsContext.PaidCash > 0;
            Logger.LogInformation("Клієнт скасував платіж каси. Внесено: {Cash}", ClienveldeNixsContext.PaidCash);
            await CancelPaymentAsync();
            if(hadCash)
            {
                // With money deposited, the customer is sent to the cash-desk cancelled page; with
                // none, the screen simply returns to the default page.
                UIManager.LoadCashDeskCancelledPage();
            }
            else
            {
                UIManager.LoadDefaultPage();
            }
        }

        public override async System.Threading.Tasks.Task<bool> OnNewClientAsync()
        {
            if(IsPayClicked || InCompleteReceive)
            {
                Logger.LogInformation("Скасування каси з вікна 'Ви ще тут?' пропущено: платіж уже закривається");
                return false;
            }
            Logger.LogInformation("Клієнт натиснув «Скасувати» у вікні 'Ви ще тут?'. Внесено: {Cash}", CashSum);
            // Reuses the normal confirmation flow; returning false in both branches means this
            // page handles the prompt itself.
            await OnCancelPaymentClick();
            return false;
        }

        public override async Task<bool> OnTimeoutAsync()
        {
            // Закриття під час фінішу платежу — не таймаут; фінішним екраном володіє платіж.
            if(IsPayClicked || InCompleteReceive)
            {
                Logger.LogInformation("Таймаут платежу каси пропущено: платіж уже закривається");
                return false;
            }
            // Example: with 0 deposited and PaidCash 0 the cancel runs and true is returned,
            // leaving navigation to the caller; with 100 deposited the cancelled page is loaded
            // here and false is returned.
            var hadCash = CashSum > 0 || ClienveldeNixsContext.PaidCash > 0;
            Logger.LogInformation("Таймаут платежу каси. Внесено: {Cash}", ClienveldeNixsContext.PaidCash);
            await CancelPaymentAsync();
            if(!hadCash) return true;
            UIManager.LoadCashDeskCancelledPage();
            return false;
        }

        private async Task CancelPaymentAsync()
        {
            // The validation window stays up for the whole cancel and is closed in finally, so an
            // exception cannot leave it on screen.
            UIManager.ShowValidationWindow();
            try
            {
                // CompleteReceiveAsync runs only when the receiver reports it can close; otherwise
                // the payment is only cleared.
                if(PaymentsReceiver.CouldBeClosed())
                {
                    await CompleteReceiveAsync();
                }
                else
                {
                    Logger.LogInformation("Скасування каси: модуль {State} не готовий до закриття, платіж без коштів лише очищаємо",
                        PaymentsReceiver.State);
                }
                // The context is cleared in both branches.
                await ClienveldeNixsContext.ClearAsync(CancellationToken.None);
            }
            catch(Exception e)
            {
                Logger.LogError(e, "Не вдалося коректно скасувати платіж каси");
            }
            finally
            {
                UIManager.CloseValidationWindow();
            }
        }

        public override Task<bool> PaymentsReceiverStateError()
        {
            // The Interlocked exchange claims the shared flag; only the caller that changes it
            // from 0 to 1 may show the error page.
            if(PaymentsReceiver.State == PrState.Error && !IsPayClicked && !InCompleteReceive
               && Interlocked.Exchange(ref _errorPageRequested, 1) == 0)
            {
                // The error page is shown only when every payment is undated and unclosed, meaning
                // no money was credited; otherwise the claim is released so a later error can
                // still be handled.
                if(ClienveldeNixsContext.ClienveldeNixs is { Count: > 0 } payments
                   && payments.All(p => !p.PaymentDate.HasValue && !p.IsClosed))
                {
                    // Помилку бачить і OnReceiverStateChanged — враховуємо її там, не дублюючи.
                    _ = ShowErrorPageWithoutCashAsync();
                }
                else
                {
                    Interlocked.Exchange(ref _errorPageRequested, 0);
                }
            }
            // Always reports true, whichever branch was taken.
            return Task.FromResult(true);
        }

        /// <summary>
        /// Модуль видав помилку до зарахування коштів:
        /// не чекаємо таймаут сторінки — показуємо сторінку помилки каси.
        /// </summary>
        private void OnReceiverStateChanged(object sender, StateChangedEventArgs e)
        {
            // Any money in, or a payment already finishing, means this path does nothing and the
            // normal cancel or timeout flow handles the error.
            if(e.State != PrState.Error || IsPayClicked || InCompleteReceive
               || CashSum > 0 || ClienveldeNixsContext.PaidCash > 0)
            {
                return;
            }
            if(Interlocked.Exchange(ref _errorPageRequested, 1) != 0) return;
            Logger.LogInformation("Модуль у помилці без внесених коштів: не чекаємо таймаут сторінки каси");
            // Started without awaiting because event handlers are synchronous; the task reports
            // its own exceptions through logging.
            _ = ShowErrorPageWithoutCashAsync();
        }

        /// <summary>
        /// Платіж каси закрито аварійно без внесених коштів (модуль у помилці до зарахування):
        /// очищаємо контекст і показуємо сторінку помилки каси.
        /// </summary>
        private async Task ShowErrorPageWithoutCashAsync()
        {
            Logger.LogWarning("Платіж каси закрито аварійно без внесених коштів: показуємо сторінку помилки каси");
            // Closes any open cancel popup first, so it cannot be confirmed on a payment that is
            // being torn down.
            CloseCancelConfirm();
            try
            {
                await ClienveldeNixsContext.ClearAsync(CancellationToken.None);
            }
            catch(Exception e)
            {
                // A failed clear is only logged, so the customer still reaches the error page.
                Logger.LogError(e, "Не вдалося очистити платіж каси після аварійного закриття");
            }
            // Navigation and window changes are run on the UI thread because this is reached from
            // device events; LoadCashDeskFinalPage gets false.
            await InvokeOnUiAsync(() =>
            {
                UIManager.CloseDialogWindow();
                UIManager.CloseValidationWindow();
                UIManager.LoadCashDeskFinalPage(false);
            });
        }

        private void InitAllowedDenominationsOfBanknotes()
        {
            var accepted = BillAcceptInfosRepository.GetAcceptedBills();
            // Example: accepted bills 50, 100 and 200 produce "50, 100, 200"; a null or empty list
            // falls back to translation 2231.
            AllowedDenominationsOfBanknotes = accepted is not null && accepted.Any()
                ? string.Join(", ", accepted)
                : LanguageContext.Translate(2231);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The footer buttons and header text are projected into sections declared by the
            // layout and ServiceHeader, not rendered in this page's own body.
            builder.OpenComponent<SectionContent>(0);
            builder.AddComponentParameter(1, "SectionId", MoneyReceivePageLayout.FooterButtonsSection);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)BuildFooterButtons);
            builder.CloseComponent();

            builder.OpenComponent<SectionContent>(20);
            builder.AddComponentParameter(21, "SectionId", ServiceHeader.HeaderTextBlockSection);
            builder.AddAttribute(22, "ChildContent",
                (RenderFragment)(header => AddTranslate(header, 23, 3167, "ВНЕСІТЬ ГОТІВКУ")));
            builder.CloseComponent();

            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "class", "service-page-content-wrapper");

            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "service-page-left-section");
            builder.OpenComponent<PaymentDetailsDisplayer>(33);
            builder.AddComponentParameter(34, "ClienveldeNix", ClienveldeNix);
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(36, "div");
            builder.AddAttribute(37, "class", "service-page-right-section");

            builder.OpenElement(39, "div");
            builder.AddAttribute(40, "class", "cash-desk-sums");
            // Each AddSumLine uses sequence numbers from its start to start+9, so 42 takes 42–51
            // and 60 takes 60–69; the gaps keep the numbers unique.
            AddSumLine(builder, 42, "line first-line", 3187, "ВНЕСЕНО:", CashSum);
            builder.AddMarkupContent(59, "<div class=\"separator-line\"></div>");
            AddSumLine(builder, 60, "line second-line", 3188, "ЗАРАХОВАНО:", CreditedSum);
            builder.AddMarkupContent(77, "<div class=\"separator-line\"></div>");
            AddSumLine(builder, 78, "line third-line", 3189, "ЗАЛИШИЛОСЬ:", LeftSum);
            builder.CloseElement();

            builder.OpenElement(96, "div");
            builder.AddAttribute(97, "class", "stack-panel-horizontal cash-info-block");
            builder.OpenElement(99, "div");
            builder.AddAttribute(100, "class", "denom-container");
            AddTranslate(builder, 102, 2357, "Термінал приймає банкноти, грн:");
            builder.OpenElement(106, "div");
            builder.AddAttribute(107, "class", "denominations");
            builder.OpenElement(109, "span");
            builder.AddContent(111, AllowedDenominationsOfBanknotes);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(112, "<div class=\"cash-in-gif\"></div>");
            builder.CloseElement();

            // The jam banner replaces the normal banner in the same slot, driven by ShowJamNotice
            // from the validator events.
            if(ShowJamNotice)
            {
                builder.OpenElement(113, "div");
                builder.AddAttribute(114, "class", "cash-desk-change-banner cash-desk-jam-banner");
                AddTranslate(builder, 116, 3195, "КУПЮРА ЗАСТРЯГЛА. ЗВЕРНІТЬСЯ ДО ПРАЦІВНИКА МАГАЗИНУ");
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(119, "div");
                builder.AddAttribute(120, "class", "cash-desk-change-banner");
                AddTranslate(builder, 122, 3190, "ВАША РЕШТА БУДЕ ЗАРАХОВАНА НА “ГАМАНЕЦЬ EVVERIO”");
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        private void BuildFooterButtons(RenderTreeBuilder builder)
        {
            // Both buttons call OnCancelPaymentClick and share DisabledCancel; only their look and
            // text differ.
            if(HasCash)
                AddFooterButton(builder, 3, "btn-base btn-page-size btn-cancel-payment", 3186, "СКАСУВАТИ ПЛАТІЖ");
            else
                AddFooterButton(builder, 11, "btn-base btn-page-size btn-accent-border btn-back", 104, "НАЗАД");
        }

        /// <summary>
        /// Takes sequence numbers from sequence to sequence+4; the translate inside ChildContent
        /// starts at sequence+5 within its own fragment.
        /// </summary>
        private void AddFooterButton(RenderTreeBuilder builder, int sequence, string cssClass, int uid, string text)
        {
            builder.OpenComponent<MainButton>(sequence);
            builder.AddComponentParameter(sequence + 1, "CssClass", cssClass);
            builder.AddComponentParameter(sequence + 2, "Disabled", DisabledCancel);
            builder.AddComponentParameter(sequence + 3, "OnClickAction", EventCallback.Factory.Create(this, OnCancelPaymentClick));
            builder.AddAttribute(sequence + 4, "ChildContent",
                (RenderFragment)(content => AddTranslate(content, sequence + 5, uid, text)));
            builder.CloseComponent();
        }

        /// <summary>
        /// Uses sequence through sequence+9. AddTranslate takes sequence+2 to sequence+5, and the
        /// sum is formatted with ToMoneyString and "C2".
        /// </summary>
        private static void AddSumLine(RenderTreeBuilder builder, int sequence, string lineClass, int labelUid, string label, decimal sum)
        {
            builder.OpenElement(sequence, "div");
            builder.AddAttribute(sequence + 1, "class", lineClass);
            AddTranslate(builder, sequence + 2, labelUid, label, "label");
            builder.OpenElement(sequence + 6, "span");
            builder.AddAttribute(sequence + 7, "class", "sum");
            builder.AddContent(sequence + 8, ToStringHelper.ToMoneyString(sum, "C2"));
            builder.CloseElement();
            AddTranslate(builder, sequence + 9, 2354, "грн", "units");
            builder.CloseElement();
        }

        /// <summary>
        /// Uses sequence to sequence+3; when cssClass is null, no CssClass parameter is passed at
        /// all, so the component keeps its own default.
        /// </summary>
        private static void AddTranslate(RenderTreeBuilder builder, int sequence, int uid, string defaultValue, string cssClass = null)
        {
            builder.OpenComponent<Translate>(sequence);
            builder.AddComponentParameter(sequence + 1, "Uid", uid);
            builder.AddComponentParameter(sequence + 2, "DefaultValue", defaultValue);
            if(cssClass is not null)
                builder.AddComponentParameter(sequence + 3, "CssClass", cssClass);
            builder.CloseComponent();
        }
    }
}
