/*
 * Runs a cash-payment screen. On load it takes a static lifecycle lock, subscribes to
 * payments-receiver, bill-validator and payment-list events, forces a cash payment method, and
 * then either resumes a paused payment or begins a new receive. Receiver events then toggle
 * buttons through virtual hooks that derived pages override, restart the UI timer and redraw. A
 * NeedCompletePayment event only records its arguments, and the next PaymentAllowed event
 * finalizes with them. Every finalization path (pay click, timeout, new client, unload,
 * already-closed payment) goes through a second static semaphore, so only one completion runs at a
 * time across all page instances. Unload unsubscribes everything and either closes payments
 * synchronously or just disables the validator, then resets the finalizer.
 */
using Galdelin.Kiosk.Interfaces.UI;
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Base;
using Galdelin.Kiosk.App.BlazorApp.Providers.Interfaces;
using Galdelin.Kiosk.App.BlazorApp.Services.Interfaces;
using Galdelin.Kiosk.Common;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.CommonExtentions;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Galdelin.Kiosk.Controls.Commands;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Interfaces.UI;
using Interfaces.CashValidator.Events;
using Interfaces.UI;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Ad;
using Garvifen.BusinessObjects.PR;
using Utilities.ExtensionHelpers;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.MoneyReceive.Base;

/// <summary>
/// Derived pages supply the visual behaviour by overriding the empty virtual hooks. The lifecycle
/// and completion logic stays here.
/// </summary>
public class MoneyReceivePage : PageBase, ICloseNotifiable
{
    [Inject]
    public IPaymentsReceiver PaymentsReceiver { get; set; }

    [Inject]
    public IPaymentFinalizer PaymentFinalizer { get; set; }

    [Inject]
    public IWindowCommands WindowCommands { get; set; }

    /// <summary>
    /// Written by NeedCompletePayment and read by InstancePaymentAllowed, which passes its Force
    /// value to the finalizer.
    /// </summary>
    protected Garvifen.BusinessObjects.Payments.NeedCompletePaymentArgs LastNeedCompletePaymentArgs { get; set; }

    /// <summary>
    /// Set to true by NeedCompletePayment and cleared when the next PaymentAllowed event with
    /// recorded arguments starts a finalization.
    /// </summary>
    protected bool NeedClosePayments { get; set; }

    /// <summary>
    /// CurrentCount is 0 while ExecuteOnCompleteReceiveEventAsync holds the semaphore. Because the
    /// semaphore is static, this is true while any page instance is completing.
    /// </summary>
    protected bool InCompleteReceive => _completeReceiveSemaphore.CurrentCount == 0;

    /// <summary>
    /// Stored on the receiver, not the page. While it is true, BeginReceiveAsync and
    /// ContinueReceive return at once and OnPageReadyAsync skips the advertisement.
    /// </summary>
    protected bool InWaitClosePayments
    {
        get => PaymentsReceiver.InWaitClosePayments;
        set => PaymentsReceiver.InWaitClosePayments = value;
    }

    /// <summary>
    /// Static with a capacity of 1, so load and unload steps of all instances of this page type
    /// exclude each other.
    /// </summary>
    private static readonly SemaphoreSlim _lifecycleLock = new(1, 1);

    /// <summary>
    /// Static guard that admits one completion at a time; callers that find it taken skip their
    /// completion instead of waiting.
    /// </summary>
    private static readonly SemaphoreSlim _completeReceiveSemaphore = new(1, 1);
    

    /// <summary>
    /// Makes PayClickInternal run at most once per page instance; nothing in this class resets it.
    /// </summary>
    public bool IsPayClicked { get; protected set; }

    /// <summary>
    /// Set once on load, when any client payment carries the listed variable.
    /// </summary>
    protected bool DisableBackButton { get; set; }

    /// <summary>
    /// These three totals are read live from the shared payments context on every render, so they
    /// are never cached.
    /// </summary>
    protected decimal CashSum => ClienveldeNixsContext.TotalCashSum;

    protected decimal CommissionSum => ClienveldeNixsContext.TotalCommSum;

    protected decimal PaySum => ClienveldeNixsContext.TotalPaySum;

    /// <summary>
    /// Called on every PaymentAllowed event and once when pay is clicked.
    /// </summary>
    protected virtual void OnPaymentAllowed()
    {
    }

    /// <summary>
    /// Receives false when the validator is busy, when a bill is accepted, or when cash already
    /// exists on load. Receives true only when the validator goes idle with PaidCash equal to 0.
    /// </summary>
    protected virtual void UpdateButtonsState(bool value)
    {
    }

    protected virtual void OnPaymentOkClosed()
    {
    }

    protected virtual void PaymentProhibited()
    {
    }

    /// <summary>
    /// Called after each accepted bill and on every idle event, regardless of paid cash.
    /// </summary>
    protected virtual void UpdateButtonsAfterStackingABill()
    {
    }

    protected override async Task OnLoadedAsync()
    {

        // The lambda's return value tells ExecuteWithLockAsync whether to close a validation
        // window it opened while waiting for the lock.
        await ExecuteWithLockAsync(async ct =>
        {
            var needCloseValidationWindow = true;

            // An already-closed payment skips all subscriptions and goes straight to forced
            // finalization. The call is not awaited, and the page returns false so the validation
            // window stays up for the final page.
            if (ClienveldeNix.IsClosed)
            {
                Logger.LogWarning("Поточний платіж вже закритий переходимо на чек CompleteReceiveAndLoadFinalPage(true)");
                CompleteReceiveAndLoadFinalPage(true);
                needCloseValidationWindow = false;
                return needCloseValidationWindow;
            }

            // The base load runs only after the closed-payment check, so a closed payment never
            // reaches it.
            await base.OnLoadedAsync();

            DisableBackButton = ClienveldeNixsContext.ClienveldeNixs.Any(x => x.HasVariable("block_back_button_on_pay"));


            // List changes from the payments context trigger a redraw through
            // ClienveldeNixsChanged.
            ClienveldeNixsContext.ClienveldeNixs.ListChanged += ClienveldeNixsChanged;

            if (PaymentsReceiver != null)
            {
                PaymentsReceiver.ValidatorIdle += InstanceValidatorIdle;
                PaymentsReceiver.ValidatorBusy += InstanceValidatorBusy;
                PaymentsReceiver.PaymentAllowed += InstancePaymentAllowed;
                PaymentsReceiver.PaymentProhibited += InstancePaymentProhibited;
                PaymentsReceiver.PaymentOkClosed += InstancePaymentOkClosed;
                PaymentsReceiver.PaymentCancelClosed += InstancePaymentCancelClosed;

                PaymentsReceiver.BillIncorrect += PaymentsReceiverBillIncorrect;
                PaymentsReceiver.BillAccepted += InstanceBillAccepted;
                PaymentsReceiver.NeedCompletePayment += NeedCompletePayment;
            }
            else
                Logger.LogWarning("Модуль PaymentsReceiver не готовий");

            if (PaymentsReceiver.Validator is {} v)
            {
                v.CassetteRemoved += OnValidatorCassetteRemoved;
                v.BillStacked += ValidatorOnBillStacked;
            }
            else
                Logger.LogWarning("Критична помиклка купюроприймача");

            var paymentMethod = ClienveldeNixsContext.PaymentMethod.GeveldeNixMethodType();

            // An unset method or any non-cash method is replaced with cash. A cash method that is
            // already chosen is kept.
            if (ClienveldeNixsContext.PaymentMethod == PaymentMethod.NotSet.GetId() ||
                paymentMethod.IsCashMethod() == false)
                ClienveldeNixsContext.SeveldeNixMethod(PaymentMethod.InCash.GetId());

            // Cash inserted earlier, for example when the page is revisited after a pause,
            // disables the buttons from the start.
            if (ClienveldeNixsContext.ClienveldeNixs.Any(cs => cs.TotalCashSum > 0))
                UpdateButtonsState(false);

            // A paused payment is resumed in the background without waiting. Otherwise the new
            // receive is awaited inside the lock with the lock's token.
            if (ClienveldeNixsContext.IsPaymentPaused)
            {
                ClienveldeNixsContext.ContinuePayment();
                ContinueReceive();
            }
            else
                await BeginReceiveAsync(ct);


            // Always true on this path, so a validation window opened by the lock wait is closed
            // once loading finishes.
            return needCloseValidationWindow;
        }, timeout: LifecycleLockTimeout);
    }


    protected override async Task OnPageReadyAsync()
    {
        await base.OnPageReadyAsync();

        // The advertisement is skipped while payments wait to be closed or when pre-info was
        // already shown on load; 5 is passed through unchanged.
        if (!InWaitClosePayments && !PreInfoShownOnLoad)
        {
            UIManager.ShowAdvertisementPopup(AdPlace.PaymentMoneyReceivePage, 5);
        }
    }


    /// <summary>
    /// Only records the request. Closing happens later, in InstancePaymentAllowed, once the
    /// receiver reports that payment is allowed.
    /// </summary>
    private void NeedCompletePayment(object sender, Garvifen.BusinessObjects.Payments.NeedCompletePaymentArgs e)
    {
        Logger.LogWarning($"Mодуль прийому платежів повідомив про необхідність закрити платежі. Причина:{e.Reason}, Force:{e.Force}.");
        LastNeedCompletePaymentArgs = e;
        NeedClosePayments = true;
    }

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();
    }

    /// <summary>
    /// The list may change on a non-UI thread. Task.Run hands the redraw to the UI dispatcher
    /// without blocking the code that raised the event.
    /// </summary>
    private void ClienveldeNixsChanged(object sender, ListChangedEventArgs e)
    {
        Task.Run(async () =>
        {
            await InvokeOnUiAsync(() =>
            {
                StateHasChanged();
            });
        });
    }

    /// <summary>
    /// Closes any open dialog once a bill is stacked, such as the rejected-bill message.
    /// </summary>
    private void ValidatorOnBillStacked(object sender, BillStackedEventArgs e)
    {
        UIManager.CloseDialogWindow();
    }

    /// <summary>
    /// Removing the cassette abandons this page for the default page; unloading then runs the
    /// closing logic.
    /// </summary>
    private void OnValidatorCassetteRemoved(object sender, EventArgs e)
    {
        Logger.LogWarning("Кассету знято!");
        UIManager.LoadDefaultPage();
    }


    /// <summary>
    /// The finalizer is told the validator closed on both OK and cancel, but only an OK close calls
    /// the derived hook.
    /// </summary>
    private void InstancePaymentOkClosed(object sender, EventArgs e)
    {
        PaymentFinalizer.ValidatorClosed = true;
        OnPaymentOkClosed();
    }

    private void InstancePaymentCancelClosed(object sender, EventArgs e)
    {
        PaymentFinalizer.ValidatorClosed = true;
    }

    /// <summary>
    /// Formats the translated template with the rejected nominal and shows it with 20 passed as the
    /// second argument. Any exception is logged so it does not escape into the receiver's event
    /// raise.
    /// </summary>
    private void PaymentsReceiverBillIncorrect(object sender, global::Interfaces.PaymentReceiver.Event.NominalEventArgs args)
    {
        try
        {
            var message = string.Format(LanguageContext.Translate(1804), args.Nominal);

            UIManager.ShowInfoMessageBox(message, 20);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, ex.Message);
        }
    }

    /// <summary>
    /// Restarting the timer after each bill makes the inactivity timeout count from the last
    /// inserted banknote.
    /// </summary>
    private void InstanceBillAccepted(object sender, Garvifen.BusinessObjects.Payments.PaymentEventArgs e)
    {
        UpdateButtonsState(false);

        UpdateButtonsAfterStackingABill();

        InvokeOnUiAsync(StateHasChanged);

        UIManager.StartTimer();
    }

    private void InstancePaymentProhibited(object sender, EventArgs e)
    {
        PaymentProhibited();

        UIManager.StartTimer();
    }

    /// <summary>
    /// The finalization call is not awaited, so OnPaymentAllowed runs right after it starts. If
    /// another completion holds the semaphore, the call does nothing.
    /// </summary>
    private void InstancePaymentAllowed(object sender, EventArgs e)
    {
        if (NeedClosePayments && LastNeedCompletePaymentArgs != null)
        {
            NeedClosePayments = false;
            UIManager.ShowValidationWindow();
            Logger.LogWarning($"Закриття платежів по умові NeedCompletePaymentArgs. Reason:'{LastNeedCompletePaymentArgs.Reason}', Force:{LastNeedCompletePaymentArgs.Force}.");
            CompleteReceiveAndLoadFinalPage(LastNeedCompletePaymentArgs.Force);
        }
        OnPaymentAllowed();
    }

    /// <summary>
    /// Busy means a bill is being processed: buttons are disabled, dialogs closed and the timer
    /// restarted.
    /// </summary>
    private void InstanceValidatorBusy(object sender, EventArgs e)
    {
        UpdateButtonsState(false);

        UIManager.CloseDialogWindow();

        UIManager.StartTimer();
    }

    /// <summary>
    /// Buttons are re-enabled only while no cash is paid. For example, after one 50 note PaidCash
    /// is 50 and they stay disabled.
    /// </summary>
    private void InstanceValidatorIdle(object sender, EventArgs e)
    {
        if (ClienveldeNixsContext.PaidCash == 0)
            UpdateButtonsState(true);

        UpdateButtonsAfterStackingABill();

        UIManager.StartTimer();

        InvokeOnUiAsync(StateHasChanged);
    }

    public override void Dispose()
    {
        base.Dispose();
    }

    /// <summary>
    /// DisposeAsync runs the unload logic after base disposal; the IsUnloaded flag makes a second
    /// call a no-op.
    /// </summary>
    public override async ValueTask DisposeAsync()
    {
        await base.DisposeAsync();
        OnUnloaded();
    }

    public override void OnUnloaded()
    {
        // -------------------------
        // 1. Подія вже оброблялася
        // -------------------------
        if (IsUnloaded)
            return;

        // Set before taking the lock, so a concurrent or repeated call returns at the first check.
        IsUnloaded = true;

        // Blocks the calling thread until done, opens no validation window while waiting, and runs
        // even if the lock stays busy past the timeout.
        ExecuteWithLock(() =>
        {
            if (PaymentsReceiver != null)
            {
                PaymentsReceiver.ValidatorIdle -= InstanceValidatorIdle;
                PaymentsReceiver.ValidatorBusy -= InstanceValidatorBusy;
                PaymentsReceiver.PaymentAllowed -= InstancePaymentAllowed;
                PaymentsReceiver.PaymentProhibited -= InstancePaymentProhibited;
                PaymentsReceiver.PaymentOkClosed -= InstancePaymentOkClosed;
                PaymentsReceiver.PaymentCancelClosed -= InstancePaymentCancelClosed;

                PaymentsReceiver.BillIncorrect -= PaymentsReceiverBillIncorrect;
                PaymentsReceiver.BillAccepted -= InstanceBillAccepted;
                PaymentsReceiver.NeedCompletePayment -= NeedCompletePayment;
            }
            else
                Logger.LogWarning("Модуль PaymentsReceiver не готовий");

            if (PaymentsReceiver.Validator is { } v)
            {
                v.CassetteRemoved -= OnValidatorCassetteRemoved;
                v.BillStacked -= ValidatorOnBillStacked;
            }
            else
                Logger.LogWarning("Критична помиклка купюроприймача");

            ClienveldeNixsContext.ClienveldeNixs.ListChanged -= ClienveldeNixsChanged;

            // -------------------------
            // 3. Основна логіка закриття
            // -------------------------
            if (!ClienveldeNixsContext.IsPaymentPaused && !InCompleteReceive && !PaymentsReceiver.CouldBeClosed())
            {
                Logger.LogInformation("Закриття сторінки: модуль {State} не готовий до закриття платежу, пропускаємо", PaymentsReceiver.State);
            }
            else if (!ClienveldeNixsContext.IsPaymentPaused && !InCompleteReceive)
            {
                UIManager.ShowValidationWindow();

                // The close token expires after the lifecycle timeout and is passed to RunSync;
                // CompleteReceiveAsync itself receives no token.
                var close = new CancellationTokenSource();
                close.CancelAfter(LifecycleLockTimeout);

                try
                {
                    // 2. В процессі (поточнму) платежу відбувся обрив сигналрки.
                    if (PageDisposedToken.IsCancellationRequested)
                    {
                        Logger.LogWarning("Закриття платежів у звязку з втратою зєднання SignalR.");

                        // A cancelled PageDisposedToken means the page was torn down mid-payment,
                        // so completion is forced; a normal unload completes with force false.
                        TaskHelper.RunSync(() => CompleteReceiveAsync(true), close.Token);

                    }
                    else
                    {
                        Logger.LogWarning("Платіж не призупинено при закритті сторінки. Патежі буде закрито.");

                        TaskHelper.RunSync(() => CompleteReceiveAsync(false), close.Token);
                    }
                        
                }
                catch (Exception ex)
                {
                    Logger.LogError(ex, "Не вдалося закрити платіж при закритті сторінки");
                    // The validation window is closed only on failure; after a successful
                    // completion it stays up.
                    UIManager.CloseValidationWindow();
                }
            }
            else
                PaymentsReceiver.Validator.Disable();

            // Runs on every branch, after any completion attempt and before the base unload.
            PaymentFinalizer.ResetState();
            base.OnUnloaded();
            // False means ExecuteWithLockAsync closes no window; none is opened here anyway.
            return false;
        }, timeout: LifecycleLockTimeout, needOpenValidationWindow: false, continueIfTimeout: true);
    }

    /// <summary>
    /// Fire-and-forget with no cancellation. Exceptions are logged rather than surfaced to the
    /// caller.
    /// </summary>
    private void ContinueReceive()
    {
        if (InWaitClosePayments)
            return;

        Task.Run(async () =>
        {
            try
            {
                await PaymentsReceiver?.ContinueReceiveAsync(CancellationToken.None);
            }
            catch (Exception exception)
            {
                Logger.Error(exception, exception.Message);
            }
        });
    }

    /// <summary>
    /// A failed start sends the kiosk back to the default page after logging.
    /// </summary>
    private async Task BeginReceiveAsync(CancellationToken token = default)
    {
        if (InWaitClosePayments)
            return;

        try
        {
            await PaymentsReceiver?.BeginReceiveAsync(token);

        }
        catch (Exception exception)
        {
            Logger.Error(exception, exception.Message);
            UIManager.LoadDefaultPage();
        }
    }

    /// <summary>
    /// Routed through the completion semaphore: if another completion is already running, this
    /// returns at once without completing anything.
    /// </summary>
    public Task CompleteReceiveAsync(bool force = false, CancellationToken token = default)
    {
        return ExecuteOnCompleteReceiveEventAsync(() => PaymentFinalizer.CompleteReceiveAsync(force, token));
    }

    /// <summary>
    /// The hook and the validation window run before finalization starts. The returned task is
    /// already complete, so callers cannot await the finalization.
    /// </summary>
    public Task PayClickInternal(CancellationToken token = default)
    {
        if (IsPayClicked)
            return Task.CompletedTask;

        IsPayClicked = true;

        OnPaymentAllowed();

        UIManager.ShowValidationWindow();

        return DoPayActions(token);
    }

    protected Task OnPayClick()
    {
        return PayClickInternal();
    }

    protected Task CompleteReceiveAndLoadFinalPage(bool force, CancellationToken token = default)
    {
        return ExecuteOnCompleteReceiveEventAsync(() => PaymentFinalizer.CompleteReceiveAndLoadFinalPageAsync(force, token), token);
    }

    /// <summary>
    /// Finalization is started on the thread pool and its task is neither awaited nor observed.
    /// </summary>
    private Task DoPayActions(CancellationToken token = default)
    {
        _ = Task.Run(() =>
        {
            Logger.LogInformation("Pay click...");
            CompleteReceiveAndLoadFinalPage(false, token);
        });

        return Task.CompletedTask;
    }

    /// <summary>
    /// Resumes a paused payment only when the current popup is an IPaymentContinuation, the UI is
    /// not in a clear state, and the receiver is in its Main state.
    /// </summary>
    public virtual void WindowClosing()
    {
        if (UIManager.Popup is IPaymentContinuation && 
            !UIManager.IsClearState && 
            PaymentsReceiver.State == PrState.Main && 
            ClienveldeNixsContext.IsPaymentPaused)
        {
            ClienveldeNixsContext.ContinuePayment();
            ContinueReceive();

            StateHasChangedOnUi();
        }
    }

    public virtual void WindowClosed() { }

    /// <summary>
    /// Reports true without inspecting the receiver state.
    /// </summary>
    public override Task<bool> PaymentsReceiverStateError()
    {
        return Task.FromResult(true);
    }


    /// <summary>
    /// With paid cash or a paused payment, the timeout forces finalization and returns false. For
    /// example, PaidCash 50 is finalized, while PaidCash 0 with no pause falls through to the base
    /// handling.
    /// </summary>
    public override async Task<bool> OnTimeoutAsync()
    {
        if (ClienveldeNixsContext.IsPaymentPaused || ClienveldeNixsContext.PaidCash > 0)
        {
            Logger.LogInformation("Закриття платіжів по таймауту...");
            UIManager.ShowValidationWindow();

            await CompleteReceiveAndLoadFinalPage(true);
            return false;
        }

        var baseResult = await base.OnTimeoutAsync();

        return baseResult;
    }

    /// <summary>
    /// Same rule as the timeout: any paid cash or a pause forces finalization instead of the base
    /// new-client handling.
    /// </summary>
    public override async Task<bool> OnNewClientAsync()
    {
        if (ClienveldeNixsContext.IsPaymentPaused || ClienveldeNixsContext.PaidCash > 0)
        {
            Logger.LogInformation("Закриття платіжів по кліку 'Сплатити' на вікні 'Ви ще тут?'...");
            UIManager.ShowValidationWindow();

            await CompleteReceiveAndLoadFinalPage(true);
            return false;
        }

        var baseResult = await base.OnNewClientAsync();

        return baseResult;
    }


    /// <summary>
    /// Two minutes, used as the default lock wait and as the deadline for closing payments on
    /// unload.
    /// </summary>
    private TimeSpan LifecycleLockTimeout = TimeSpan.FromMinutes(2);

    /// <summary>
    /// Асинхронно входить у критичну секцію для дій при закритті сторінки.
    /// Функцію ExecuteWithLockAsync можна використовувати повторно.
    /// З кожним входом семофор закидується і відкидується.
    /// </summary>
    protected async Task ExecuteWithLockAsync(
    Func<CancellationToken, Task<bool>> action,
    TimeSpan? timeout = null,
    bool needOpenValidationWindow = true,
    bool continueIfTimeout = true,
    CancellationToken cancellationToken = default)
    {
        var timeoutValue = timeout ?? LifecycleLockTimeout;

        // A zero-wait attempt first, so the validation window is shown only when the lock is
        // actually busy.
        var acquired = await _lifecycleLock.WaitAsync(0);

        var openedValidationWindow = false;
        var actionRequestsClose = false;

        CancellationTokenSource linkedCts = null;

        try
        {
            if (!acquired)
            {
                if (needOpenValidationWindow)
                {
                    await InvokeOnUiAsync(() =>
                    {
                        UIManager.ShowValidationWindow();
                    });

                    openedValidationWindow = true;
                }

                linkedCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
                // This wait is bounded only by the timeout; the caller's token does not cancel it.
                acquired = await _lifecycleLock.WaitAsync(timeoutValue);

                if (!acquired)
                {
                    Logger.LogError($"LifecycleLock не звільнився за {timeoutValue.TotalSeconds} секунд.");

                    // With continueIfTimeout set, the action runs without holding the lock, and
                    // the finally block skips Release because acquired stays false.
                    if (!continueIfTimeout)
                    {
                        if (openedValidationWindow)
                        {
                            await InvokeOnUiAsync(() =>
                            {
                                UIManager.CloseValidationWindow();
                            });
                        }
                        return;
                    }
                    else
                    {
                        Logger.LogWarning("Продовжуємо незважаючи на LifecycleLock.");
                    }
                }
            }

            try
            {
                // Cancellation and other exceptions from the action are logged, not rethrown, and
                // actionRequestsClose stays false.
                actionRequestsClose = await action(cancellationToken);
            }
            catch (OperationCanceledException)
            {
                Logger.LogInformation("ExecuteWithLockAsync: action cancelled.");
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Помилка в action ExecuteWithLockAsync");
            }
        }
        finally
        {
            // Releases only a lock this call acquired, so a timed-out run cannot over-release it.
            if (acquired)
            {
                try
                {
                    _lifecycleLock.Release();
                }
                catch (SemaphoreFullException ex)
                {
                    Logger.LogError(ex, "Release called more times than Wait");
                }
            }

            // The window is closed only if this call opened it and the action returned true. For
            // example, a lock wait on load followed by a normal load closes it, while the
            // closed-payment path keeps it.
            if (openedValidationWindow && actionRequestsClose)
            {
                await InvokeOnUiAsync(() =>
                {
                    UIManager.CloseValidationWindow();
                });
            }              

            linkedCts?.Dispose();
        }
    }

    /// <summary>
    /// Wraps ExecuteWithLockAsync in Task.Run and blocks on the result, so the async work does not
    /// need to resume on the blocked caller's thread.
    /// </summary>
    protected void ExecuteWithLock(
    Func<bool> action,
    TimeSpan? timeout = null,
    bool needOpenValidationWindow = true,
    bool continueIfTimeout = true)
    {
        Task.Run(() => ExecuteWithLockAsync(
            ct => Task.FromResult(action()),
            timeout,
            needOpenValidationWindow,
            continueIfTimeout,
            CancellationToken.None))
        .GetAwaiter()
        .GetResult();
    }

    protected async Task ExecuteOnCompleteReceiveEventAsync(
        Func<Task> action,
        CancellationToken token = default)
    {
        if (action == null)
            return;

        // A zero-wait try: a second caller does not queue and returns immediately without running
        // its action.
        var success = await _completeReceiveSemaphore.WaitAsync(0);

        if (!success)
        {
            return;
        }

        try
        {
            await action();
        }
        finally
        {
            // Released even when the action throws, so a failed completion does not block later
            // ones.
            _completeReceiveSemaphore.Release();
        }
    }

    /// <summary>
    /// Same guard, but a skipped or null action yields default(TResult), for example false for bool
    /// or null for a reference type.
    /// </summary>
    protected async Task<TResult> ExecuteOnCompleteReceiveEventAsync<TResult>(
        Func<Task<TResult>> action,
        CancellationToken token = default)
    {
        if (action == null)
            return default;

        var success = await _completeReceiveSemaphore.WaitAsync(0);

        if (!success)
        {
            return default;
        }

        try
        {
            return await action();
        }
        finally
        {
            _completeReceiveSemaphore.Release();
        }
    }

}
