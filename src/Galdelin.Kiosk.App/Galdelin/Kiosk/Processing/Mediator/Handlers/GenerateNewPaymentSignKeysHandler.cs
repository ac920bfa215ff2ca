/*
 * Regenerates the kiosk's payment signing keys on a remote command. It reports success, or failure
 * with the exception message, back to the server.
 */
using Galdelin.Kiosk.Processing.Mediator.Requests;
using Interfaces.Certificates;
using MediatR;
using Microsoft.Extensions.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Galdelin.Kiosk.Processing.Mediator.Handlers
{
    public class GenerateNewPaymentSignKeysHandler : BaseCommandHandler,
        IRequestHandler<GenerateNewPaymentSignKeys>
    {
        private readonly ICertificateManager _certificateManager;

        public GenerateNewPaymentSignKeysHandler(IServiceProvider serviceProvider, ILogger<GenerateNewPaymentSignKeysHandler> logger,
            ICertificateManager certificateManager)
            : base(serviceProvider, logger)
        {
            _certificateManager = certificateManager;
        }

        public async Task<Unit> Handle(GenerateNewPaymentSignKeys request, CancellationToken cancellationToken)
        {
            try
            {
                LogStartCommand("Генерація нових ключів для підпису платежів...");
                // No certificate is passed here, unlike re-registration, which passes the newly
                // imported one. Existing keys are not cleared beforehand in this handler.
                _certificateManager.GenerateNewKeys(null, true);
                LogEndCommand("Генерація нових ключів для підпису платежів успішно завершена.");
                await SendCommandResult(request, cancellationToken);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, ex.Message);
                // Any exception, including one raised while sending the success result, is turned
                // into a failed result with its message.
                await SendCommandResult(request, false, ex.Message, cancellationToken);
            }

            return Unit.Value;
        }
    }
}
