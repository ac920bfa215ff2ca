/*
 * Reports a remote command's outcome to the processing server: the success flag, the message (when
 * one is given) and the time it was executed are written onto the command, which goes back through
 * IUpdatesApiClient.UpdateCommandAsync (with the override certificate when the request carries
 * one). "Safe": a failure to report is logged and never reaches the command that reports.
 */
using Galdelin.Kiosk.Integration.Api;
using Galdelin.Kiosk.Processing.Mediator.Requests;
using MediatR;
using Microsoft.Extensions.Logging;

namespace Galdelin.Kiosk.Processing.Mediator.Handlers;

public class SendCommandStatusSafeHandler : IRequestHandler<SendCommandStatusSafeRequest>
{
    private readonly IUpdatesApiClient _updatesApiClient;
    private readonly ILogger<SendCommandStatusSafeHandler> _logger;

    public SendCommandStatusSafeHandler(IUpdatesApiClient updatesApiClient, ILogger<SendCommandStatusSafeHandler> logger)
    {
        _updatesApiClient = updatesApiClient;
        _logger = logger;
    }

    public async Task<Unit> Handle(SendCommandStatusSafeRequest request, CancellationToken cancellationToken)
    {
        var command = request.Command;
        if (command == null)
            return Unit.Value;

        command.ExecutedSuccess = request.IsSuccess;
        if (request.Message != null)
            command.ErrorMessage = request.Message;
        command.ExecutedTime = DateTime.Now;

        try
        {
            await _updatesApiClient.UpdateCommandAsync(command, request.OverrideCertifate, cancellationToken);
            _logger.LogInformation("Статус команди #{0} відправлено: {1}. {2}", command.KioskCommandID, request.IsSuccess, request.Message);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Не вдалося відправити статус команди #{0}: {1}", command.KioskCommandID, ex.Message);
        }

        return Unit.Value;
    }
}
