/*
 * Runs a settlement on the card payment terminal for a remote command. It parses the optional
 * merchant id from the arguments and resolves the settlement manager from the service provider
 * only when the terminal is enabled. The outcome is written to the command and sent back.
 */
using Galdelin.Kiosk.Processing.Mediator.Requests;
using Galdelin.Kiosk.Processing.SendLog;
using Interfaces.PosTerminal;
using Interfaces.PosTerminal.Models;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;
using Utilities.ExtensionHelpers;

namespace Galdelin.Kiosk.Processing.Mediator.Handlers
{
    // "Обробка команди - Звірка з розрахунком (Settlement) на POS-терміналі".
    //
    // Параметри команди — у RawArgs (як і в інших handler'ах):
    //   PosMerchantId — id торговця, по якому вибирати термінал. Опційний — якщо порожній або немає в рядку, передається null.
    //
    // Результат: ExecutedSuccess = результат звірки; ErrorMessage — "OK" або повідомлення про помилку (чи повідомлення винятку).
    public class PosSettlementHandler : BaseCommandHandler, IRequestHandler<PosSettlementRequest>
    {
        public PosSettlementHandler(IServiceProvider serviceProvider,
            ILogger<PosSettlementHandler> logger)
            : base(serviceProvider, logger)
        {
        }

        public async Task<Unit> Handle(PosSettlementRequest request, CancellationToken cancellationToken)
        {
            LogStartCommand("PosSettlement...");

            // Stays null when the arguments are empty or when PosMerchantId yields no value. The
            // null is then passed unchanged to the settlement manager.
            byte? merchantId = null;
            if (!string.IsNullOrEmpty(request.Command.RawArgs))
            {
                var commandArgs = new KioskArguments(request.Command.RawArgs);
                merchantId = commandArgs["PosMerchantId"]?.ToNullableByte();   // null = из настроек

            }

            // Cancellation is excluded from the catch, so it propagates and no result is sent.
            // Every other error is reported with its message.
            try
            {
                SettlementOperationResult operationResult = PosSettlementInner(request.Command, merchantId);

                request.Command.ExecutedSuccess = operationResult.Result;
                request.Command.ErrorMessage = operationResult.Result ? "OK" : operationResult.ErrorMessage;
            }
            catch (Exception ex) when (!(ex is OperationCanceledException))
            {
                Logger.Error(ex);
                request.Command.ExecutedSuccess = false;
                request.Command.ErrorMessage = ex.Message;
            }

            await SendCommandResult(request.Command, cancellationToken);

            LogEndCommand("PosSettlement команда виконана.");
            return Unit.Value;
        }

        private SettlementOperationResult PosSettlementInner(Garvifen.BusinessObjects.Kiosk.KioskCommand executingCommand, byte? merchantId)
        {
            // A disabled terminal throws here. Handle turns that into a failed result carrying
            // this message.
            if (!Settings.DeviceSettings.UsePosTerminal)
            {
                throw new InvalidOperationException("POS термінал не активовано (Settings.DeviceSettings.UsePosTerminal = false). Продовжити звірку неможливо.");
            }

            // A manager is resolved for each settlement and disposed as soon as Settlement
            // returns.
            using (var posSettlementManager = ServiceProvider.GetRequiredService<IPosSettlementManager>())
            {
                return posSettlementManager.Settlement(merchantId);
            }
        }

    }
}
