/*
 * Builds the service-menu main tab and runs its buttons: network info, the banknote acceptor,
 * printers and a group of kiosk commands. On first render the tab reads the acceptor's current
 * state and subscribes to its events. Each event handler rewrites the shown name, status text and
 * button flags, then asks for a re-render on the UI thread. The subscriptions are removed when
 * Token is cancelled. The two printer buttons share one semaphore, so a search and a queue clear
 * never run at the same time. Confirmation dialogs go through UIManager with separate callbacks
 * for confirm, decline and timeout.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.ServiceMenu.Components;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.ServiceMenu.Main;
using Galdelin.Kiosk.Common.Interfaces.Watchdog;
using Galdelin.Kiosk.Data.BusinessObjects.Commands;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Handlers.Requests.Kiosks;
using Galdelin.Kiosk.Integration.Api;
using Galdelin.Kiosk.Interfaces.Printers;
using Galdelin.Kiosk.Processing.Mediator.Requests;
using Galdelin.Kiosk.Utilities;
using Interfaces;
using Interfaces.CashValidator;
using Interfaces.CashValidator.Enums;
using Interfaces.CashValidator.Events;
using Interfaces.UI;
using MediatR;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Utilities.ExtensionHelpers;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.ServiceMenu.Main.TabItems
{
    /// <summary>
    /// Menu tab rendered by hand in BuildRenderTree. The fields below are the state the render
    /// reads, and the validator event handlers and click handlers are the only code that changes
    /// them.
    /// </summary>
    public class MainMenuContent : BaseMenuTab
    {
        [Inject]
        public IUpdatesApiClient UpdatesApiClient { get; set; } = default!;
        [Inject]
        public IPrintQueueCleaner PrintQueueCleaner { get; set; } = default!;
        [Inject]
        public IWatchdogService WatchdogService { get; set; } = default!;
        /// <summary>
        /// Re-read on every access, so after a search it returns whatever validator
        /// PaymentsReceiver holds at that moment. It is null when either PaymentsReceiver or its
        /// validator is null.
        /// </summary>
        public ICashValidator? Validator => this.PaymentsReceiver?.Validator;
        /// <summary>
        /// Read from kiosk properties on each access. When true, the maintenance button shows a
        /// popup instead of writing the event log.
        /// </summary>
        public bool UseTeleramBotTO => KioskPropertyProvider.GetBool(KioskPropertyKeys.UseTelegramBotForTO);
        /// <summary>
        /// The button flags below feed straight into the Disabled parameters in BuildRenderTree.
        /// Each validator event handler sets them for its state and then re-renders.
        /// </summary>
        public bool ValidatorReinitDisabled { get; private set; } = false;
        public bool ValidatorTestDisabled { get; private set; } = false;
        public bool ValidatorStackBillDisabled { get; private set; } = false;
        /// <summary>
        /// Controls whether the stack-bill button is rendered at all. The test click sets it to
        /// true when it enables acceptance and to false when it disables acceptance.
        /// </summary>
        public bool ValidatorStackBillIsVisible { get; private set; } = false;
        public bool ValidatorFindBillDisabled { get; private set; } = false;
        /// <summary>
        /// The label follows the action the test click will take: "Тест" while the device is
        /// disabled, "Завершити" while idling (the click disables it), and "Повернути" while a bill
        /// is in escrow (the click returns it).
        /// </summary>
        public string ValidatorTestBtnText { get; private set; } = "Тест";
        public string ValidatrorName { get; private set; } = string.Empty;
        public string ValidatrorState { get; private set; } = string.Empty;
        /// <summary>
        /// Evaluated on each render. It is false when there is no validator, and it decides whether
        /// the unlock button is drawn.
        /// </summary>
        public bool IsValidatorBlocked => Validator?.IsBlocked ?? false;
        /// <summary>
        /// Has a single slot. Both printer handlers call WaitAsync(0), so a click that arrives
        /// while the other action is running returns at once instead of queueing.
        /// </summary>
        private readonly SemaphoreSlim _printerSemaphore = new(1, 1);
        /// <summary>
        /// The validator is wired only after the base class has finished its own first-render work.
        /// </summary>
        protected override async Task OnFirstRenderAsync()
        {
            await base.OnFirstRenderAsync();
            await InitValidator();
        }
        /// <summary>
        /// Runs at first render and again after each search. It refreshes the name and status, then
        /// brings the flags up to date for an already-open device by calling the matching handler
        /// directly. After that it subscribes to every event. Finally it ties UninitValidator to
        /// Token so the subscriptions end when the token is cancelled.
        /// </summary>
        private async Task InitValidator()
        {
            UpdateValidatorState();

            // The pattern binds the instance to a local, so all the subscriptions go to one object
            // even if the Validator property changes meanwhile. A closed or missing device gets no
            // subscriptions.
            if (Validator is { IsOpen: true } validator)
            {
                // Only these four states have their handler replayed. Any other state keeps the
                // GetTextState text and the current flag values until the next event arrives.
                switch (validator.CurrentState)
                {
                    case ValidatorState.Disabled:
                        ValidatorOnDisabled(this, EventArgs.Empty);
                        break;
                    case ValidatorState.CassetteRemoved:
                        ValidatorOnCassetteRemoved(this, EventArgs.Empty);
                        break;
                    case ValidatorState.CassetteFull:
                        ValidatorOnCassetteFull(this, EventArgs.Empty);
                        break;
                    case ValidatorState.Initializing:
                        ValidatorOnInitializing(this, EventArgs.Empty);
                        break;
                    default:
                        break;
                }

                // These events can fire outside the render context, which is why every handler
                // ends with PushValidatorUpdates instead of setting state and stopping there.
                validator.AcceptingBill += ValidatorOnAcceptingBill;
                validator.BillJammed += ValidatorOnBillJammed;
                validator.BillReturned += ValidatorOnBillReturned;
                validator.Busy += ValidatorOnBusy;
                validator.CassetteFull += ValidatorOnCassetteFull;
                validator.CassetteRemoved += ValidatorOnCassetteRemoved;
                validator.Cheated += ValidatorOnCheated;
                validator.Disabled += ValidatorOnDisabled;
                validator.EscrowBill += ValidatorOnEscrowBill;
                validator.Failure += ValidatorOnFailure;
                validator.HoldingBill += ValidatorOnHoldingBill;
                validator.Idling += ValidatorOnIdling;
                validator.Initializing += ValidatorOnInitializing;
                validator.Pause += ValidatorOnPause;
                validator.RejectingBill += ValidatorOnRejectingBill;
                validator.ReturningBill += ValidatorOnReturningBill;
                validator.SmartEmptied += ValidatorOnSmartEmptied;
                validator.SmartEmptying += ValidatorOnSmartEmptying;
                validator.VlaidatorBlocked += VlaidatorBlocked;
            }

            // If Token is already cancelled, CancellationToken.Register runs the callback
            // immediately. The device is then disabled and unsubscribed straight away.
            Token.Register(UninitValidator);
        }

        /// <summary>
        /// Only re-renders. IsValidatorBlocked reads the device live, so the unlock button appears
        /// or disappears on that render.
        /// </summary>
        private void VlaidatorBlocked(object? sender, VlaidatorBlockedEventArgs e)
        {
            PushValidatorUpdates();
        }

        /// <summary>
        /// Disables the acceptor first, so it stops taking bills once the page stops listening. It
        /// then removes the same handlers InitValidator added. The whole body sits in a catch-all,
        /// so this cancellation callback never throws back to the code that cancels the token.
        /// </summary>
        private void UninitValidator()
        {
            try
            {
                DisableValidator();

                if (Validator is { IsOpen: true } validator)
                {
                    validator.AcceptingBill -= ValidatorOnAcceptingBill;
                    validator.BillJammed -= ValidatorOnBillJammed;
                    validator.BillReturned -= ValidatorOnBillReturned;
                    validator.Busy -= ValidatorOnBusy;
                    validator.CassetteFull -= ValidatorOnCassetteFull;
                    validator.CassetteRemoved -= ValidatorOnCassetteRemoved;
                    validator.Cheated -= ValidatorOnCheated;
                    validator.Disabled -= ValidatorOnDisabled;
                    validator.EscrowBill -= ValidatorOnEscrowBill;
                    validator.Failure -= ValidatorOnFailure;
                    validator.HoldingBill -= ValidatorOnHoldingBill;
                    validator.Idling -= ValidatorOnIdling;
                    validator.Initializing -= ValidatorOnInitializing;
                    validator.Pause -= ValidatorOnPause;
                    validator.RejectingBill -= ValidatorOnRejectingBill;
                    validator.ReturningBill -= ValidatorOnReturningBill;
                    validator.SmartEmptied -= ValidatorOnSmartEmptied;
                    validator.SmartEmptying -= ValidatorOnSmartEmptying;
                    validator.VlaidatorBlocked -= VlaidatorBlocked;
                }
            }
            catch { }
        }

        /// <summary>
        /// Acts only on an open device. A failure is logged by its message alone and is not
        /// rethrown, so callers continue with their next step.
        /// </summary>
        private void DisableValidator()
        {
            if (this.Validator is { IsOpen: true })
            {
                try
                {
                    this.Validator.Disable();
                }
                catch (Exception ex)
                {
                    this.Logger.LogError(ex.Message);
                }
            }
        }

        /// <summary>
        /// While the device initializes, test and reinit are both locked. They are re-enabled by
        /// later events such as idling, disabled or bill returned.
        /// </summary>
        private void ValidatorOnInitializing(object? sender, EventArgs e)
        {
            ValidatrorState = "Ініціалізація пристрою";
            ValidatorTestDisabled = true;
            ValidatorReinitDisabled = true;

            PushValidatorUpdates();
        }

        /// <summary>
        /// Idling means acceptance is on. Test stays enabled and is relabelled so that the next
        /// click disables the device. Stacking stays off because there is no bill yet.
        /// </summary>
        private void ValidatorOnIdling(object? sender, EventArgs e)
        {
            ValidatrorState = "Очікування купюри";
            ValidatorTestDisabled = false;
            ValidatorReinitDisabled = false;
            ValidatorStackBillDisabled = true;
            ValidatorTestBtnText = "Завершити";

            PushValidatorUpdates();
        }

        private void ValidatorOnAcceptingBill(object? sender, EventArgs e)
        {
            ValidatrorState = "Купюра прийнята та перевіряється";
            ValidatorTestDisabled = true;
            ValidatorReinitDisabled = true;
            ValidatorStackBillDisabled = true;

            PushValidatorUpdates();
        }

        /// <summary>
        /// The bill is held after validation. Stack becomes available, and test is relabelled to
        /// return the bill; this matches the BillValid case in OnValidatorTestClickAsync. For
        /// example, Denomination 100 gives the status "Купюра номіналом 100 пройшла перевірку".
        /// </summary>
        private void ValidatorOnEscrowBill(object? sender, EscrowBillEventArgs e)
        {
            ValidatrorState = $"Купюра номіналом {e.Denomination} пройшла перевірку";
            ValidatorTestDisabled = false;
            ValidatorReinitDisabled = true;
            ValidatorStackBillDisabled = false;
            ValidatorTestBtnText = "Повернути";

            PushValidatorUpdates();
        }

        private void ValidatorOnReturningBill(object? sender, EventArgs e)
        {
            ValidatrorState = "Купюра буде повернена";
            ValidatorTestDisabled = true;
            ValidatorReinitDisabled = true;
            ValidatorStackBillDisabled = true;

            PushValidatorUpdates();
        }

        /// <summary>
        /// The reject code is shown as two uppercase hex digits after "0x", followed by the
        /// device's own description of that code. For example, a value of 28 prints as "0x1C".
        /// </summary>
        private void ValidatorOnRejectingBill(object? sender, RejectingBillEventArgs e)
        {
            ValidatrorState = $"Купюра повертається. Код помилки: 0x{Convert.ToByte(e.ValidatorRejectCode):X2} ({this.Validator.GetRejectCodeDescr(e.ValidatorRejectCode)})";
            ValidatorTestDisabled = true;
            ValidatorReinitDisabled = true;
            ValidatorStackBillDisabled = true;

            PushValidatorUpdates();
        }

        /// <summary>
        /// After a returned bill, test and reinit open up again and stacking is closed, because
        /// there is nothing left to stack.
        /// </summary>
        private void ValidatorOnBillReturned(object? sender, EventArgs e)
        {
            ValidatrorState = "Купюра повернена";
            ValidatorTestDisabled = false;
            ValidatorReinitDisabled = false;
            ValidatorStackBillDisabled = true;

            PushValidatorUpdates();
        }

        private void ValidatorOnHoldingBill(object? sender, EventArgs e)
        {
            ValidatrorState = "Купюра затримана на 10 секунд";
            ValidatorTestDisabled = true;
            ValidatorReinitDisabled = true;

            PushValidatorUpdates();
        }

        private void ValidatorOnCheated(object? sender, EventArgs e)
        {
            ValidatrorState = "Спроба шахрайства";
            ValidatorTestDisabled = true;
            ValidatorReinitDisabled = true;

            PushValidatorUpdates();
        }

        /// <summary>
        /// The disabled state is treated as the ready state here. Test and reinit are enabled, and
        /// the label goes back to "Тест" so the next click starts acceptance again.
        /// </summary>
        private void ValidatorOnDisabled(object? sender, EventArgs e)
        {
            ValidatrorState = "Робочий (ОК)";
            ValidatorTestDisabled = false;
            ValidatorReinitDisabled = false;
            ValidatorTestBtnText = "Тест";

            PushValidatorUpdates();
        }

        private void ValidatorOnPause(object? sender, EventArgs e)
        {
            ValidatrorState = "Пауза в работі";
            ValidatorTestDisabled = true;
            ValidatorReinitDisabled = false;

            PushValidatorUpdates();
        }

        /// <summary>
        /// Reinit stays enabled on failure, so the technician can close and reopen the device from
        /// this tab. The failure code uses the same hex format as the reject code.
        /// </summary>
        private void ValidatorOnFailure(object? sender, FailureEventArgs e)
        {
            ValidatrorState = $"Помилка пристрою. Код помилки: 0x{Convert.ToByte(e.ValidatorFailureCode):X2} ({this.Validator.GetFailureCodeDescr(e.ValidatorFailureCode)})";
            ValidatorTestDisabled = true;
            ValidatorReinitDisabled = false;

            PushValidatorUpdates();
        }

        private void ValidatorOnCassetteRemoved(object? sender, EventArgs e)
        {
            ValidatrorState = "Стекер знятий";
            ValidatorTestDisabled = true;
            ValidatorReinitDisabled = true;

            PushValidatorUpdates();
        }

        private void ValidatorOnCassetteFull(object? sender, EventArgs e)
        {
            ValidatrorState = "Стекер заповнений";
            ValidatorTestDisabled = true;
            ValidatorReinitDisabled = true;

            PushValidatorUpdates();
        }

        /// <summary>
        /// The status shows e.MilliSec unchanged inside the text. Reinit stays available while test
        /// is locked.
        /// </summary>
        private void ValidatorOnBusy(object? sender, BusyEventArgs e)
        {
            ValidatrorState = $"Пристрій заблоковано на {e.MilliSec} мілісекунд";
            ValidatorTestDisabled = true;
            ValidatorReinitDisabled = false;

            PushValidatorUpdates();
        }

        /// <summary>
        /// Both flags are checked on their own. If both are true, the cassette text wins because it
        /// is assigned last. If neither is true, the previous status text stays while the flags
        /// still change.
        /// </summary>
        private void ValidatorOnBillJammed(object? sender, BillJammedEventArgs e)
        {
            if (e.InValidator)
                ValidatrorState = "Купюра зажувана в механізмі купюроприймача";
            if (e.InCassette)
                ValidatrorState = "Купюра зажувана в стекері";

            ValidatorTestDisabled = true;
            ValidatorReinitDisabled = false;

            PushValidatorUpdates();
        }

        private void ValidatorOnSmartEmptying(object? sender, DispensingBillEventArgs e)
        {

        }

        private void ValidatorOnSmartEmptied(object? sender, DispensingBillEventArgs e)
        {

        }

        /// <summary>
        /// Shows "Невідомо" for both name and state when there is no validator. A null state goes
        /// through GetTextState, which returns the same word.
        /// </summary>
        private void UpdateValidatorState()
        {
            ValidatrorName = this.Validator != null ? this.Validator.DispalayInfo : "Невідомо";
            ValidatrorState = GetTextState(this.Validator?.CurrentState);

            PushValidatorUpdates();
        }

        /// <summary>
        /// Interim texts shown while the search below is running. InitValidator replaces them once
        /// the search returns.
        /// </summary>
        private void SearchValidatorState()
        {
            ValidatrorName = "Пошук купюрників...";
            ValidatrorState = "Невідомо";
            PushValidatorUpdates();
        }

        /// <summary>
        /// Acts according to the device's current state. Disabled means enable acceptance and show
        /// the stack button; BillValid means return the held bill; Idling means disable the device
        /// and hide the stack button. Any other state does nothing but still triggers a re-render.
        /// Status text changes arrive later through the events. A closed or missing device is
        /// ignored.
        /// </summary>
        private async Task OnValidatorTestClickAsync()
        {
            if (this.Validator is { IsOpen: true })
            {
                switch (Validator.CurrentState)
                {
                    case ValidatorState.Disabled:
                        {
                            try
                            {
                                Validator.Enable(true);
                                ValidatorStackBillIsVisible = true;
                            }
                            catch (Exception ex)
                            {
                                Logger.LogError(ex.Message);
                            }
                            break;
                        }
                    case ValidatorState.BillValid:
                        {
                            try
                            {
                                Validator.ReturnBill();
                            }
                            catch (Exception ex)
                            {
                                Logger.LogError(ex.Message);
                            }
                            break;
                        }
                    case ValidatorState.Idling:
                        {
                            try
                            {
                                Validator.Disable();
                                ValidatorStackBillIsVisible = false;
                            }
                            catch (Exception ex)
                            {
                                Logger.LogError(ex.Message);
                            }
                            break;
                        }
                }

                PushValidatorUpdates();
            }
        }

        /// <summary>
        /// Asks PaymentsReceiver to hold the escrowed bill with no time limit, so it stays put
        /// while the dialog is open. The confirm callback stacks the bill and locks the stack
        /// button. The decline callback and the last callback (logged as not confirmed) both return
        /// the bill.
        /// </summary>
        private async Task OnValidatorStackBillClickAsync()
        {
            this.PaymentsReceiver.HoldBillInfinite();

            UIManager.ShowDialogWindowMessageBox("Бажаєте вкласти банкноту в стекер?",
                                                 7,
                                                 true,
                                                 false,
                                                 async () =>
                                                 {
                                                     this.Logger.LogInformation("Вкладаємо банкноту з сервісного меню.");

                                                     try
                                                     {
                                                         this.Validator.StackBill();
                                                     }
                                                     catch (Exception ex)
                                                     {
                                                         this.Logger.LogError(ex.Message);
                                                     }

                                                     ValidatorStackBillDisabled = true;
                                                     // This callback runs outside the component's own
                                                     // event dispatch, so the re-render has to be
                                                     // requested explicitly.
                                                     InvokeOnUiAsync(this.StateHasChanged);
                                                 },
                                                 async () =>
                                                 {
                                                     this.Logger.LogInformation("Користувач Відмінив вкладання банкноти в стекер, банкнота буде повернтуа.");
                                                     this.Validator.ReturnBill();
                                                 },
                                                 null,
                                                 null,
                                                 async () =>
                                                 {
                                                     this.Logger.LogInformation("Користувач не підтвердив вкладання банкноти в стекер, банкнота буде повернтуа.");
                                                     this.Validator.ReturnBill();
                                                 },
                                                 true,
                                                 false);
        }

        /// <summary>
        /// Locks the find button and renders that change before doing any slow work. If there is no
        /// usable device, it goes straight to a search over all validator types. Otherwise it
        /// closes the current device and tears down its wiring first. In both cases it then
        /// re-wires through InitValidator. The finally block unlocks the button even when the
        /// search throws.
        /// </summary>
        private async Task OnValidatorFindClickAsync()
        {
            try
            {
                ValidatorFindBillDisabled = true;
                await InvokeOnUiAsync(StateHasChanged);

                if (Validator == null || this.Validator.CurrentState == ValidatorState.Unknown)
                {
                    Logger.LogInformation("Купюроприймач не знайдено, починаємо пошук...");

                    SearchValidatorState();

                    await PaymentsReceiver.InitializeValidator(Validators.All, "-1", null);
                }
                else
                {
                    Logger.LogInformation("Купюроприймач вже використовується, гасимо його...");

                    // Runs the same teardown that token cancellation triggers, against the
                    // instance that is about to be replaced.
                    UninitValidator();

                    try
                    {
                        // The one-second pause after Close runs before the new search starts.
                        // A failure to close is logged and the search still goes ahead.
                        this.Validator.Close();
                        await Task.Delay(1000);
                    }
                    catch (Exception ex)
                    {
                        Logger.LogError(ex, "Щось пішло не так...");
                    }

                    SearchValidatorState();

                    await PaymentsReceiver.InitializeValidator(Validators.All, "-1", null);
                }

                // InitValidator reads the Validator property again, so it wires whatever instance
                // the search has just installed.
                await InitValidator();
            }
            finally
            {
                ValidatorFindBillDisabled = false;
                await InvokeOnUiAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Reopens the device by closing and then opening it. The new status comes back through the
        /// events, so this method does not touch the flags itself.
        /// </summary>
        private async Task OnValidatorReinitClickAsync()
        {
            try
            {
                Validator.Close();
                Validator.Open();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex.Message);
            }
        }

        /// <summary>
        /// Unlocks the device and then reopens it with Close and Open. Nothing happens when there
        /// is no validator. The button that calls this is drawn only while IsValidatorBlocked is
        /// true.
        /// </summary>
        private async Task OnUnlockValidatorClickAsync()
        {
            if (this.Validator != null)
            {
                try
                {
                    this.Validator.UnlockValidator();
                    this.Logger.LogInformation("Валідатор розблоковано.");

                    this.Validator.Close();
                    this.Validator.Open();
                }
                catch (Exception ex)
                {
                    this.Logger.Error(ex);
                }
            }
        }

        /// <summary>
        /// Static mapping from a device state to its display text. Both null and any value not
        /// listed here give "Невідомо". UpdateValidatorState uses it before any event has arrived.
        /// </summary>
        public static string GetTextState(ValidatorState? state)
        {
            var retval = "Невідомо";

            if (state is null) return retval;

            if (state.HasValue)
            {
                switch (state)
                {
                    case ValidatorState.Initializing:
                        retval = "Ініціалізація пристрою";
                        break;
                    case ValidatorState.Idling:
                        retval = "Очікування купюри";
                        break;
                    case ValidatorState.Accepting:
                        retval = "Купюра прийнята та перевіряється";
                        break;
                    case ValidatorState.BillValid:
                        retval = "Купюра номіналом пройшла перевірку";
                        break;
                    case ValidatorState.Returning:
                        retval = "Купюра буде повернена";
                        break;
                    case ValidatorState.Rejecting:
                        retval = "Купюра повертається.";
                        break;
                    case ValidatorState.BillReturned:
                        retval = "Купюра повернена";
                        break;
                    case ValidatorState.HoldingBill:
                        retval = "Купюра затримана на 10 секунд";
                        break;
                    case ValidatorState.Cheated:
                        retval = "Спроба шахрайства";
                        break;
                    case ValidatorState.Disabled:
                        retval = "Пристрій заблоковано";
                        break;
                    case ValidatorState.Pause:
                        retval = "Пауза в работі";
                        break;
                    case ValidatorState.Failure:
                        retval = "Помилка пристрою.";
                        break;
                    case ValidatorState.CassetteRemoved:
                        retval = "Стекер знятий";
                        break;
                    case ValidatorState.CassetteFull:
                        retval = "Стекер заповнений";
                        break;
                    case ValidatorState.Stacking:
                        retval = "Купюра вкладається в стекер";
                        break;
                    case ValidatorState.CassetteJammed:
                        retval = "Купюра зажована";
                        break;
                    default:
                        break;
                }
            }

            return retval;
        }

        /// <summary>
        /// Posts StateHasChangedSafe to the UI context without awaiting it, so event handlers
        /// return to the device code at once.
        /// </summary>
        private void PushValidatorUpdates()
        {
            InvokeOnUiAsync(this.StateHasChangedSafe);
        }

        /// <summary>
        /// Gives up immediately when a printer search holds the semaphore. The release sits in
        /// finally, so a throwing cancel still frees the semaphore for the next click.
        /// </summary>
        private async Task OnPrinterClearQueueClickAsync()
        {
            if (!await this._printerSemaphore.WaitAsync(0))
                return;

            try
            {
                //зупиняємо будь-яку активність, якщо вона є з принтером
                await PrintQueueCleaner.CancelAllJobsAsync();
            }
            catch (Exception ex)
            {
                this.Logger.Error(ex);
            }
            finally
            {
                _printerSemaphore.Release();
            }
        }

        

        /// <summary>
        /// Bound to the printer search button. It is true from the start of a search until its
        /// finally block runs.
        /// </summary>
        protected bool PrinterSearchDisabled { get; set; } = false;
        /// <summary>
        /// Guarded twice: the tab's semaphore stops overlap with queue clearing, and
        /// PaymentsReceiver.CanSearchPrinter stops overlap with any other user of that shared flag.
        /// When the flag is already false, the method returns early through finally.
        /// </summary>
        private async Task OnPrinterSearchClickAsync()
        {
            if (!await this._printerSemaphore.WaitAsync(0))
                return;

            try
            {
                PrinterSearchDisabled = true;
                // The disabled button is rendered before the long search starts, so a second tap
                // cannot start another search.
                await StateHasChangedOnUi();

                if (!PaymentsReceiver.CanSearchPrinter)
                    return;

                PaymentsReceiver.CanSearchPrinter = false;

                // Task.Run moves the synchronous search off the UI context, so the tab keeps
                // rendering while printers are probed.
                try
                {
                    await Task.Run(() => { PaymentsReceiver.SearchPrintersSync(); });
                }
                finally
                {
                    PaymentsReceiver.CanSearchPrinter = true;
                }
            }
            catch (Exception ex)
            {
                this.Logger.Error(ex);
            }
            finally
            {
                PrinterSearchDisabled = false;

                _printerSemaphore.Release();
            }
        }

        /// <summary>
        /// Tied to the "Пройти тест" button, which is always rendered disabled.
        /// </summary>
        private Task OnPassTestClickAsync()
        {

            return Task.CompletedTask;
        }

        /// <summary>
        /// When the kiosk property asks for the bot popup, the method shows it and returns without
        /// writing anything. Otherwise it logs the user's login and id, records a maintenance event
        /// through Mediator, and then shows an info message.
        /// </summary>
        public async Task OnCarryOutMaintenanceClickAsync()
        {
            if (UseTeleramBotTO)
            {
                UIManager.ShowTelegramTOPopup(60);
                return;
            }

            var eventLog = $"Проведений технічний огляд. Користувач: {UserLogin} ({UserId})";
            Logger.LogInformation(eventLog);

            await Mediator.Send(new AddEventLog(EventSource.Kiosk, EventCode.UserActionMaintenance, eventLog));

            UIManager.ShowInfoMessageBox(1709, 10);
        }

        /// <summary>
        /// Settings are saved before the restart call, which is the last step of this method.
        /// </summary>
        public Task OnRebootDispatcherClickAsync()
        {
            SaveSetting();

            ApplicationController.Restart();

            return Task.CompletedTask;
        }

        /// <summary>
        /// Same order as the software restart: save the settings, then restart the operating
        /// system.
        /// </summary>
        public Task OnRebootOSClickAsync()
        {
            SaveSetting();

            ApplicationController.RestartOS();

            return Task.CompletedTask;
        }

        /// <summary>
        /// Does nothing when RemoteController is null. Otherwise it asks for an immediate command
        /// fetch.
        /// </summary>
        public Task OnRunServerCommandsClick()
        {
            this.RemoteController?.ForceCommandFetch();

            return Task.CompletedTask;
        }

        /// <summary>
        /// Syncs the time zone first, then asks the network for the UTC time. The clock is set only
        /// when a value comes back and SetSystemTime reports success. Either way the current local
        /// time is shown. An exception is only logged, with no message box, and the method always
        /// completes synchronously.
        /// </summary>
        public Task OnSynchronizeTimeWithNTPServerClickAsync()
        {
            try
            {
                Logger.LogInformation("Синхронізація часового поясу...");
                SystemTime.SyncTimeZone();

                Logger.LogInformation("Отримання часу з NTP серверу...");
                var utcTime = SystemTime.GetUtcNetworkTime();

                if (utcTime.HasValue && SystemTime.SetSystemTime(utcTime.Value))
                {
                    Logger.LogInformation($"Час успішно встановлено. {DateTime.Now:dd.MM.yyyy HH:mm:ss}");
                    UIManager.ShowInfoMessageBox($"Час успішно встановлено.{Environment.NewLine}{DateTime.Now:dd.MM.yyyy HH:mm:ss}", 10);
                }
                else
                {
                    UIManager.ShowInfoMessageBox($"Невдалося встановити час.{Environment.NewLine}{DateTime.Now:dd.MM.yyyy HH:mm:ss}", 10, true);
                }

            }
            catch (Exception ex)
            {
                this.Logger.LogError(ex, ex.Message);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Shows a 30-minute warning dialog. On confirm it closes the dialog, pauses the watchdog,
        /// starts sddm on Linux, and then shuts the dispatcher down with ExitToOS. The dialog has
        /// no decline action, and an exception while showing it is logged.
        /// </summary>
        public async Task OnCloseSoftwareAndGoToOSClickAsync()
        {
            try
            {
                Logger.LogInformation("Відображення діалогового вікна: \"Закриття Kiosk.App і вихід на робочий стіл\"");

                UIManager.ShowMessageBoxAdditionalDialogWindow(@"<span><span style=""color: var(--error, red);"">Увага!</span><br/>Натиснувши ""<b>Так</b>"" буде завершено роботу Kiosk.App та Watchdog на 30 хв.,<br/>та здійснено перехід в ОС.<br/><br/><b>Примітка.</b> Запустити ПЗ можливо в<br/>будь-який час вручну або ж воно автоматично запуститься після закінчення таймауту в 30 хв.</span>
", 30, isErrorMessage: false, true, async () =>
                                                                                        {
                                                                                            UIManager.CloseDialogWindow(true);

                                                                                            // The watchdog is paused before the dispatcher shuts
                                                                                            // down, matching the dialog's text that both stay
                                                                                            // stopped for up to 30 minutes.
                                                                                            await WatchdogService.PauseWatchdogAsync(Token);

                                                                                            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                                                                                            {
                                                                                                await CmdCommand.RunSudoWithPipeAsync("systemctl start sddm", "SUDO_PASSWORD_PLACEHOLDER", PageDisposedToken); // після зупинки Watchdog запускаємо sddm
                                                                                            }

                                                                                            DispatcherController.ShutdownDispatcher(ExitReason.ShutdownWithDelayStart, true);
                                                                                        });
            }
            catch (Exception ex)
            {
                this.Logger.LogError(ex, ex.Message);
            }
        }

        /// <summary>
        /// Stops early with an error message when there is no network connection. Otherwise it
        /// builds the request: UserId becomes null when it is 0, and the command ids come from the
        /// SoftCommands property, with a default when the property is not set.
        /// </summary>
        public async Task OnSendStandardCommandsClickAsync()
        {
            try
            {
                if (!NetworkDeviceManager.IsConnected)
                {
                    UIManager.ShowInfoMessageBox($"Не вдалося відправти базові команди на термінал.\nВідсутній зв'язок.", 10, true);
                    return;
                }

                SendGenKioskCommandsArgs args = new SendGenKioskCommandsArgs();
                args.UserId = UserId != 0 ? UserId : null;
                args.Command = new List<KioskCommandArgs>();

                var commandskeys = await Mediator.Send(new GetKioskProperty(KioskPropertyKeys.SoftCommands, "4,12,36,6"));
                var commands = commandskeys.GetList();
                // Entries that don't parse as int are skipped. The final message still lists every
                // entry, so if GetList yields "4", "x" and "12", ids 4 and 12 are sent but the
                // message shows "4, x, 12".
                foreach (string command in commands)
                {
                    if (int.TryParse(command, out var commandId))
                    {
                        args.Command.Add(new KioskCommandArgs { CommandId = commandId });
                    }
                }

                // The server reply is discarded. CancellationToken.None means leaving the page
                // does not cancel the send. A failure falls through to the catch block's log and
                // error box.
                await UpdatesApiClient.SendKioskCommand(args, CancellationToken.None);

                UIManager.ShowInfoMessageBox($"Відправлені наступні команди на термінал: {string.Join(", ", commands)}.", 20);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Не вдалося відправти базові команди на термінал " + ex.Message);
                UIManager.ShowInfoMessageBox($"Не вдалося відправти базові команди на термінал.", 10, true);
            }
        }

        /// <summary>
        /// Returns as soon as the dialog is shown; all the work happens in the callbacks. On
        /// confirm it logs, closes the dialog and sends UpdateSoftwareRequest. Decline and timeout
        /// only log and close. encName is captured once for all three log lines.
        /// </summary>
        private Task OnUpdateSoftwareClickAsync()
        {
            Logger.LogInformation("Відображення вікна підтвердження оновлення ПЗ.");

            var encName = UserName + " (" + UserLogin + ")";

            UIManager.ShowDialogWindowMessageBox(
                "Ви дійсно бажаєте оновити програмне забезпечення?",
                30,
                false,
                false,
                async () =>
                    {
                        Logger.LogInformation($"Користувач {encName} підтвердив оновлення ПЗ.");

                        UIManager.CloseDialogWindow(true);

                        await Mediator.Send(new UpdateSoftwareRequest(), CancellationToken.None);
                    },
                async () =>
                    {
                        Logger.LogInformation($"Користувач {encName} відхилив оновлення ПЗ.");

                        UIManager.CloseDialogWindow(true);
                    },
                null,
                null,
                async () =>
                    {
                        Logger.LogInformation($"Оновлення ПЗ не підтверджено вихід по таймауту.");

                        UIManager.CloseDialogWindow(true);
                    },
                true,
                false);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Lays out an info header followed by four group boxes: network, cash acceptor, printers
        /// and commands. Every sequence number is a fixed literal that must stay unique and
        /// unchanged for its position, because Blazor diffs renders by these numbers. Conditional
        /// buttons keep their own numbers, so showing or hiding them does not disturb their
        /// siblings.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "content-host");
            // Every element carries the same scope attribute, so the tab's scoped styles apply to
            // it.
            builder.AddAttribute(2, "b-yvfx8gjzwl");

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "info-block");
            builder.AddAttribute(5, "b-yvfx8gjzwl");
            builder.OpenComponent<KioskInfo>(6);
            builder.AddComponentParameter(7, "IsShortInfo", true);
            builder.CloseComponent();
            builder.OpenElement(9, "h3");
            builder.AddAttribute(10, "b-yvfx8gjzwl");
            builder.OpenComponent<Translate>(11);
            builder.AddComponentParameter(12, "Uid", -1);
            builder.AddComponentParameter(13, "DefaultValue", "Сервісне меню");
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenComponent<GroupBox>(15);
            builder.AddComponentParameter(16, "Header", "Мережеві параметри");
            builder.AddComponentParameter(17, "ContentCss", "network-parameters");
            // ChildContent is passed as a RenderFragment. The inner builder draws into the group
            // box and uses its own run of sequence numbers.
            builder.AddAttribute(18, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<NetworkDevicesList>(19);
                content.CloseComponent();
                content.OpenComponent<NetworkCheck>(21);
                content.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<GroupBox>(23);
            builder.AddComponentParameter(24, "Header", "Купюроприймач");
            builder.AddAttribute(25, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(26, "div");
                content.AddAttribute(27, "class", "cash-acceptor");
                content.AddAttribute(28, "b-yvfx8gjzwl");

                content.OpenElement(29, "div");
                content.AddAttribute(30, "class", "info");
                content.AddAttribute(31, "b-yvfx8gjzwl");
                content.OpenElement(32, "span");
                content.AddAttribute(33, "class", "validator-name");
                content.AddAttribute(34, "b-yvfx8gjzwl");
                // Name and status are plain fields. They change only through the handlers, each of
                // which asks for a re-render.
                content.AddContent(35, ValidatrorName);
                content.CloseElement();
                content.OpenElement(37, "span");
                content.AddAttribute(38, "b-yvfx8gjzwl");
                content.AddMarkupContent(39, "Статус: ");
                content.AddContent(40, ValidatrorState);
                content.CloseElement();
                content.CloseElement();

                content.OpenElement(42, "div");
                content.AddAttribute(43, "class", "cash-acceptor-btns");
                content.AddAttribute(44, "b-yvfx8gjzwl");

                content.OpenComponent<Button>(45);
                content.AddComponentParameter(46, "Text", "Реініціалізація");
                content.AddComponentParameter(47, "CssClass", "connection-btn");
                // The Disabled values come from the flags the current validator event set, so the
                // buttons follow the device's state.
                content.AddComponentParameter(48, "Disabled", ValidatorReinitDisabled);
                content.AddComponentParameter(49, "OnClickAction", EventCallback.Factory.Create(this, OnValidatorReinitClickAsync));
                content.CloseComponent();

                content.OpenComponent<Button>(51);
                content.AddComponentParameter(52, "Text", ValidatorTestBtnText);
                content.AddComponentParameter(53, "CssClass", "connection-btn");
                content.AddComponentParameter(54, "Disabled", ValidatorTestDisabled);
                content.AddComponentParameter(55, "OnClickAction", EventCallback.Factory.Create(this, OnValidatorTestClickAsync));
                content.CloseComponent();

                // Drawn only after the test click has started acceptance. Inside it,
                // ValidatorStackBillDisabled keeps the button locked until a bill is in escrow.
                if (ValidatorStackBillIsVisible)
                {
                    content.OpenComponent<Button>(56);
                    content.AddComponentParameter(57, "Text", "Вкласти банкноту");
                    content.AddComponentParameter(58, "CssClass", "connection-btn");
                    content.AddComponentParameter(59, "Disabled", ValidatorStackBillDisabled);
                    content.AddComponentParameter(60, "OnClickAction", EventCallback.Factory.Create(this, OnValidatorStackBillClickAsync));
                    content.CloseComponent();
                }

                content.OpenComponent<Button>(61);
                content.AddComponentParameter(62, "Text", "Пошук");
                content.AddComponentParameter(63, "CssClass", "connection-btn");
                content.AddComponentParameter(64, "Disabled", ValidatorFindBillDisabled);
                content.AddComponentParameter(65, "OnClickAction", EventCallback.Factory.Create(this, OnValidatorFindClickAsync));
                content.CloseComponent();

                // IsValidatorBlocked is read live from the device during render, and the blocked
                // event triggers the re-render that reveals this button.
                if (IsValidatorBlocked)
                {
                    content.OpenComponent<Button>(66);
                    content.AddComponentParameter(67, "Text", "Розблокувати");
                    content.AddComponentParameter(68, "CssClass", "connection-btn");
                    content.AddComponentParameter(69, "Disabled", !IsValidatorBlocked);
                    content.AddComponentParameter(70, "OnClickAction", EventCallback.Factory.Create(this, OnUnlockValidatorClickAsync));
                    content.CloseComponent();
                }

                content.CloseElement();
                content.CloseElement();
            }));
            builder.CloseComponent();

            builder.OpenComponent<GroupBox>(72);
            builder.AddComponentParameter(73, "Header", "Принтери");
            builder.AddAttribute(74, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(75, "div");
                content.AddAttribute(76, "class", "printers");
                content.AddAttribute(77, "b-yvfx8gjzwl");
                content.OpenComponent<PrinterDevicesList>(78);
                content.CloseComponent();

                content.OpenElement(80, "div");
                content.AddAttribute(81, "class", "printer-btns-search");
                content.AddAttribute(82, "b-yvfx8gjzwl");

                content.OpenComponent<Button>(83);
                content.AddComponentParameter(84, "Text", "Пошук принтерів");
                content.AddComponentParameter(85, "CssClass", "printer-search-btn");
                content.AddComponentParameter(86, "Disabled", PrinterSearchDisabled);
                content.AddComponentParameter(87, "OnClickAction", EventCallback.Factory.Create(this, OnPrinterSearchClickAsync));
                content.CloseComponent();

                content.OpenComponent<Button>(89);
                content.AddComponentParameter(90, "Text", "Очистити чергу друку");
                content.AddComponentParameter(91, "CssClass", "printer-search-btn");
                // This button has no Disabled binding. Repeated taps are absorbed by the printer
                // semaphore instead.
                content.AddComponentParameter(92, "OnClickAction", EventCallback.Factory.Create(this, OnPrinterClearQueueClickAsync));
                content.CloseComponent();

                content.CloseElement();
                content.CloseElement();
            }));
            builder.CloseComponent();

            builder.OpenComponent<GroupBox>(94);
            builder.AddComponentParameter(95, "Header", "Команди");
            builder.AddAttribute(96, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(97, "div");
                content.AddAttribute(98, "class", "command-buttons");
                content.AddAttribute(99, "b-yvfx8gjzwl");

                content.OpenComponent<Button>(100);
                content.AddComponentParameter(101, "Text", "Пройти тест");
                // Rendered permanently disabled, so its handler is never reached through this
                // button.
                content.AddComponentParameter(102, "Disabled", true);
                content.AddComponentParameter(103, "CssClass", "command-btn");
                content.AddComponentParameter(104, "OnClickAction", EventCallback.Factory.Create(this, OnPassTestClickAsync));
                content.CloseComponent();

                content.OpenComponent<Button>(106);
                content.AddComponentParameter(107, "Text", "Провести ТО");
                content.AddComponentParameter(108, "CssClass", "command-btn");
                content.AddComponentParameter(109, "OnClickAction", EventCallback.Factory.Create(this, OnCarryOutMaintenanceClickAsync));
                content.CloseComponent();

                content.OpenComponent<Button>(111);
                content.AddComponentParameter(112, "Text", "Перезавантажити ПЗ");
                content.AddComponentParameter(113, "CssClass", "command-btn");
                content.AddComponentParameter(114, "OnClickAction", EventCallback.Factory.Create(this, OnRebootDispatcherClickAsync));
                content.CloseComponent();

                content.OpenComponent<Button>(116);
                content.AddComponentParameter(117, "Text", "Перезавантажити ОС");
                content.AddComponentParameter(118, "CssClass", "command-btn");
                content.AddComponentParameter(119, "OnClickAction", EventCallback.Factory.Create(this, OnRebootOSClickAsync));
                content.CloseComponent();

                content.OpenComponent<Button>(121);
                content.AddComponentParameter(122, "Text", "Виконати команди з серверу");
                content.AddComponentParameter(123, "CssClass", "command-btn");
                content.AddComponentParameter(124, "OnClickAction", EventCallback.Factory.Create(this, OnRunServerCommandsClick));
                content.CloseComponent();

                content.OpenComponent<Button>(126);
                content.AddComponentParameter(127, "Text", "Синхронізувати час із NTP сервером");
                content.AddComponentParameter(128, "CssClass", "command-btn");
                content.AddComponentParameter(129, "OnClickAction", EventCallback.Factory.Create(this, OnSynchronizeTimeWithNTPServerClickAsync));
                content.CloseComponent();

                content.OpenComponent<Button>(131);
                content.AddComponentParameter(132, "Text", "Закрити ПЗ та перейти в ОС");
                content.AddComponentParameter(133, "CssClass", "command-btn");
                content.AddComponentParameter(134, "OnClickAction", EventCallback.Factory.Create(this, OnCloseSoftwareAndGoToOSClickAsync));
                content.CloseComponent();

                content.OpenComponent<Button>(136);
                content.AddComponentParameter(137, "Text", "Відправити стандартні команди");
                content.AddComponentParameter(138, "CssClass", "command-btn");
                content.AddComponentParameter(139, "OnClickAction", EventCallback.Factory.Create(this, OnSendStandardCommandsClickAsync));
                content.CloseComponent();

                content.OpenComponent<Button>(141);
                content.AddComponentParameter(142, "Text", "Оновити ПЗ");
                content.AddComponentParameter(143, "CssClass", "command-btn");
                // Only opens the confirmation dialog. The update itself is sent from the dialog's
                // confirm callback.
                content.AddComponentParameter(144, "OnClickAction", EventCallback.Factory.Create(this, OnUpdateSoftwareClickAsync));
                content.CloseComponent();

                content.CloseElement();
            }));
            builder.CloseComponent();

            builder.CloseElement();
        }
    }
}
