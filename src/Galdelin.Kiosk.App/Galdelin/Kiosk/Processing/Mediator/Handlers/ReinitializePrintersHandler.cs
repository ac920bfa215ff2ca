/*
 * Reinitializes the receipt printers on remote command. It asks the payments receiver to search
 * for printers, then closes, reopens and re-initializes each printer that is currently open.
 * Success, or the exception message on failure, is reported back through the base handler's
 * command-result sending.
 */
using Galdelin.Kiosk.Common;
using Galdelin.Kiosk.Processing.Mediator.Requests;
using MediatR;
using Microsoft.Extensions.Logging;

namespace Galdelin.Kiosk.Processing.Mediator.Handlers
{
    public class ReinitializePrintersHandler : BaseCommandHandler,
        IRequestHandler<ReinitializePrinters>
    {
        private readonly IPaymentsReceiver _paymentsReceiver;

        public ReinitializePrintersHandler(IServiceProvider serviceProvider,
            ILogger<ReinitializePrintersHandler> logger,
            IPaymentsReceiver paymentsReceiver) : base(serviceProvider, logger)
        {
            _paymentsReceiver = paymentsReceiver;
        }

        public async Task<Unit> Handle(ReinitializePrinters request, CancellationToken cancellationToken)
        {
            try
            {
                // Printers is read after this call, so the loop works on the list the search
                // leaves behind.
                _paymentsReceiver.SearchPrintersSync();

                var printers = _paymentsReceiver.Printers;
                for (int i = 0; i < printers.Count; i++)
                {
                    // Null slots and printers that are not open are skipped, so only devices that
                    // are already open get cycled.
                    if (printers[i] is not null
                        && printers[i].IsOpen)
                    {
                        printers[i].Close();
                        printers[i].Open();
                        printers[i].Init();
                    }
                }

                await SendCommandResult(request, cancellationToken);
            }
            catch (Exception ex)
            {
                // An exception from any printer stops the loop and leaves the later printers
                // untouched. The failure is then reported with the exception message.
                Logger.Error(ex);
                await SendCommandResult(request, false, ex.Message, cancellationToken);
            }

            return Unit.Value;
        }
    }
}
