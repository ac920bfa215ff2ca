/*
 * Reinitializes the bill acceptor on remote command. It reads an optional unlock_validator flag
 * from the command's raw arguments and makes one attempt to connect a validator if none is
 * present. It refuses to act while the validator is handling money; otherwise it closes the
 * validator and reopens it after a short pause. Every outcome except cancellation ends in a
 * command result sent back through the base handler.
 */
using Galdelin.Kiosk.Common;
using Galdelin.Kiosk.Data.Handlers.Requests.Kiosks;
using Galdelin.Kiosk.Processing.SendLog;
using Galdelin.Kiosk.Processing.Mediator.Requests;
using MediatR;
using Microsoft.Extensions.Logging;
using Garvifen.BusinessObjects.Kiosk;

namespace Galdelin.Kiosk.Processing.Mediator.Handlers
{
    public class ReinitializeValidatorHandler : BaseCommandHandler,
        IRequestHandler<ReinitializeValidatorRequest>
    {
        private readonly IPaymentsReceiver _paymentsReceiver;

        public ReinitializeValidatorHandler(IServiceProvider serviceProvider,
            ILogger<ReinitializeValidatorHandler> logger,
            IPaymentsReceiver paymentsReceiver) : base(serviceProvider, logger)
        {
            _paymentsReceiver = paymentsReceiver;
        }

        public async Task<Unit> Handle(ReinitializeValidatorRequest request, CancellationToken cancellationToken)
        {
            Logger.LogInformation("Выполнение команды реинициализации купюроприемника");

            KioskCommand kioskCommand = request.Command;
            try
            {
                var validator = _paymentsReceiver.Validator;

                // Stays false when the arguments cannot be parsed, and only the exact value "1"
                // turns unlocking on.
                var needUnlockValidator = false;
                // Парсинг команды должен быть выполнен независимо от наличия валидатора.
                try
                {
                    var kioskArguments = new KioskArguments(kioskCommand.RawArgs);
                    needUnlockValidator = kioskArguments["unlock_validator"] == "1";
                }
                catch (Exception argEx) when (argEx is not OperationCanceledException)
                {
                    Logger.LogError(argEx, "Помилка при розборі аргументів команди");
                }

                if (validator is null)
                {
                    Logger.LogWarning("Не знайдно купюроприймач, спроба підключитися до купюроприймача...");
                    // Only one connection attempt is made. If Validator is still null afterwards,
                    // the command fails with a "not found" result and returns early.
                    await _paymentsReceiver.InitializeValidator();
                    validator = _paymentsReceiver.Validator;
                    if (validator is null)
                    {
                        Logger.LogWarning("Спроба підключення до купюроприймача не вдала.");
                        await SendCommandResult(kioskCommand, false, "Не знайдено купюроприймач.", cancellationToken);
                        return Unit.Value;
                    }
                    else
                    {
                        if (needUnlockValidator)
                        {
                            Logger.LogInformation("Розблокування купюроприймача.");
                            validator.UnlockValidator();
                        }
                    }
                }

                // Thrown so that the outer catch reports the failure with this message. The device
                // is not closed while it is handling money.
                if (validator.IsReceivingMoney)
                {
                    throw new InvalidOperationException("Выполнение команды невозможно, купюроприемник работает с деньгами");
                }
                if (needUnlockValidator)
                {
                    Logger.LogInformation("Розблокування купюроприймача.");
                    validator.UnlockValidator();
                }

                validator.Close();
                // The 500 ms pause sits between Close and Open. A cancelled token ends the wait
                // with OperationCanceledException, which the outer filter does not catch, so no
                // result is sent in that case.
                try
                {
                    await Task.Delay(500, cancellationToken);
                }
                finally
                {
                    validator.Open();
                }

                await SendCommandResult(kioskCommand, cancellationToken);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                Logger.Error(ex);
                await SendCommandResult(kioskCommand, false, ex.Message, cancellationToken);
            }

            return Unit.Value;
        }
    }
}
