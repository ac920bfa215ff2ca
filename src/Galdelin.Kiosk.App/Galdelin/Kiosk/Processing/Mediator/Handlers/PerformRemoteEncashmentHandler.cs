/*
 * Runs a remote cash collection. It first waits briefly for the kiosk's default page, then reads
 * the user and the partial flag from the command. For a full collection on a payout-capable
 * validator, it first moves the payout bills to the stacker and waits on an event the validator
 * raises. It then asks the encashment manager to collect and reports the outcome, with errors
 * accumulated in the command's error message. The reset event field links the waiting code in
 * Handle with the validator callback.
 */
using Galdelin.Kiosk.Common;
using Galdelin.Kiosk.Common.Interfaces.Waiters;
using Galdelin.Kiosk.Processing.Mediator.Requests;
using Galdelin.Kiosk.Processing.SendLog;
using Interfaces;
using MediatR;
using Microsoft.Extensions.Logging;
using Garvifen.BusinessObjects.Kiosk;
using Garvifen.BusinessObjects.PR;
using System;
using System.Threading;
using System.Threading.Tasks;
using Utilities.ExtensionHelpers;
using _interface = Interfaces.CashValidator;
using Enums = Interfaces.CashValidator.Enums;

namespace Galdelin.Kiosk.Processing.Mediator.Handlers
{
    public class PerformRemoteEncashmentHandler : BaseCommandHandler,
        IRequestHandler<PerformRemoteEncashmentRequest>
    {
        private readonly IEncashmentManager _encashmentManager;
        private readonly IPaymentsReceiver _paymentsReceiver;
        private readonly IDefaultPageWaiter _defaultPageWaiter;
        /// <summary>
        /// Reset before each wait and set either by the SmartEmptied callback or in finally.
        /// Because it is a field, every call on the same handler instance shares it.
        /// </summary>
        private ManualResetEvent ValidatorFloated = new ManualResetEvent(false);

        public PerformRemoteEncashmentHandler(IServiceProvider serviceProvider, ILogger<PerformRemoteEncashmentHandler> logger,
            IEncashmentManager encashmentManager, IPaymentsReceiver paymentsReceiver, IDefaultPageWaiter defaultPageWaiter)
            : base(serviceProvider, logger)
        {
            _encashmentManager = encashmentManager;
            _paymentsReceiver = paymentsReceiver;
            _defaultPageWaiter = defaultPageWaiter;
        }

        public async Task<Unit> Handle(PerformRemoteEncashmentRequest request, CancellationToken cancellationToken)
        {
            // Waits for the default page, with a limit of 5 seconds, before the command arguments
            // are read.
            await _defaultPageWaiter.WaitAsync(TimeSpan.FromSeconds(5), ct: cancellationToken);

            KioskCommand executingCommand = request?.Command;
            _interface.ICashValidator validator = _paymentsReceiver?.Validator;
            try
            {
                var kioskArgs = new KioskArguments(executingCommand!.RawArgs);
                int userId = kioskArgs["user_id"].ToInt();
                string partialEncashmentParam = kioskArgs["is_partial_encashment"];
                // Partial collection is possible only on a payout validator. There, a missing or
                // empty parameter or "1" means partial, and any other value, such as "0", means
                // full. Without payout the collection is always full.
                bool isPartialEncashment = (validator?.IsPayout ?? false) && (
                    string.IsNullOrEmpty(partialEncashmentParam) || partialEncashmentParam == "1");
                Logger.LogInformation("Виконання віддаленої {encashmentType} інкасації, код користувача = {userId}.", isPartialEncashment ? "часткової" : "повної", userId);

                bool doEncashment = true;
                if (validator?.IsPayout ?? false)
                {
                    // Для касет выполняем действия перед инкассацией
                    if (!isPartialEncashment && _paymentsReceiver!.CanPayout)
                    {
                        // A full collection on a payout unit also needs the payments receiver to
                        // report CanPayout. If the validator is already in the Stacked state, the
                        // collection is refused with a message.
                        if (validator!.CurrentState != Enums.ValidatorState.Stacked)
                        {
                            // Если режим не достигнут, значит касета не заполнена.
                            // Необходимо сместить все напольные банкноты из XDispenser'а в Stacker
                            ValidatorFloated.Reset();
                            validator.SmartEmptied += Validator_SmartEmptied;
                            if (_paymentsReceiver.MoveAllBillsFromPayoutToStacker(out var errorMessage, PrState.PayoutOperation))
                            {
                                // Ожидаем, пока все напольные банкноты будут перемещены в стэкер
                                // The event was reset before the move started, so a Set from an
                                // earlier run does not release this wait. WaitOne then blocks this
                                // thread for up to 6 minutes until the callback sets it.
                                if (!ValidatorFloated.WaitOne(TimeSpan.FromMinutes(6)))
                                {
                                    // Messages are appended with a newline, so several failures in
                                    // one run add up in the reported text.
                                    executingCommand!.ErrorMessage += "Таймаут при очікуванні операції переміщення банкнот." + Environment.NewLine;
                                    doEncashment = false;
                                }
                            }
                            else
                            {
                                executingCommand!.ErrorMessage += errorMessage + Environment.NewLine;
                                doEncashment = false;
                            }
                        }
                        else
                        {
                            executingCommand!.ErrorMessage += "Неможливо провести повну інкасацію так як касета заповнена." + Environment.NewLine;
                            doEncashment = false;
                        }
                    }
                }

                // When preparing the cassette failed, the collection is skipped and the command is
                // marked failed.
                if (!doEncashment)
                {
                    executingCommand!.ExecutedSuccess = false;
                }
                else if (_encashmentManager != null)
                {
                    // A false Result becomes an exception, so the catch block marks the command
                    // failed. The manager's comment is added in parentheses when it is present.
                    EncashResult res = await _encashmentManager.PerformRemoteEncashmentAsync(userId, isPartialEncashment, cancellationToken);
                    if (!res.Result)
                    {
                        throw new ArgumentException("Інкасація не проведена" + (string.IsNullOrEmpty(res.Comment) ? string.Empty : $" ({res.Comment})") + ".");
                    }
                    executingCommand!.ExecutedSuccess = true;
                }
                else
                {
                    Logger.LogWarning("{content}", "Не знайдено EncashmentManager.");
                    // ExecutedSuccess is not set in this branch, only the message.
                    executingCommand!.ErrorMessage = "Не знайдено EncashmentManager.";
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                if (executingCommand != null)
                {
                    executingCommand.ExecutedSuccess = false;
                    executingCommand.ErrorMessage += ex.Message;
                }
            }
            finally
            {
                // Unsubscribes and sets the event in every outcome, so nothing is left waiting on
                // it.
                if (validator != null)
                {
                    validator.SmartEmptied -= Validator_SmartEmptied;
                }
                ValidatorFloated.Set();
            }

            Logger.LogInformation("Віддалена інкасація завершена");
            // Sent after every outcome, including an exception, with whatever ExecutedSuccess and
            // ErrorMessage were set.
            await SendCommandResult(executingCommand, cancellationToken);
            return Unit.Value;
        }
        /// <summary>
        /// Runs on the validator's SmartEmptied event. It unsubscribes itself so later events do
        /// not touch the reset event, then releases the wait in Handle.
        /// </summary>
        private void Validator_SmartEmptied(object sender, global::Interfaces.CashValidator.Events.DispensingBillEventArgs e)
        {
            Logger.LogInformation("Проведення інкасації...");
            var validator = _paymentsReceiver?.Validator;
            if (validator != null) validator.SmartEmptied -= Validator_SmartEmptied;
            ValidatorFloated.Set();
        }
    }
}
