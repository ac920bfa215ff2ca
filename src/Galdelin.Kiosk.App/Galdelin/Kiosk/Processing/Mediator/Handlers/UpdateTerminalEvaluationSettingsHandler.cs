/*
 * Handles the terminal-evaluation-settings command by always throwing NotImplementedException. No
 * result is sent to the server from this handler, and the services passed to the base class go
 * unused here.
 */
using Galdelin.Kiosk.Processing.Mediator.Requests;
using MediatR;
using Microsoft.Extensions.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Galdelin.Kiosk.Processing.Mediator.Handlers;

public class UpdateTerminalEvaluationSettingsHandler(IServiceProvider serviceProvider, ILogger<UpdateTerminalEvaluationSettingsHandler> logger)
    : BaseCommandHandler(serviceProvider, logger), IRequestHandler<UpdateTerminalEvaluationSettings>
{
    public Task<Unit> Handle(UpdateTerminalEvaluationSettings request, CancellationToken cancellationToken)
    {
        throw new NotImplementedException("Команду не реалізолвано.");
    }
}
