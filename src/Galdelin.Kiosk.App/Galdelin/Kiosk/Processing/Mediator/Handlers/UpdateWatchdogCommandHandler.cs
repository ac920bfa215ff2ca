/*
 * Handles the watchdog-update command by always throwing NotImplementedException, so nothing is
 * changed and no result is sent from here.
 */
using Galdelin.Kiosk.Processing.Mediator.Requests;
using MediatR;
using Microsoft.Extensions.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Galdelin.Kiosk.Processing.Mediator.Handlers;

public class UpdateWatchdogCommandHandler(IServiceProvider serviceProvider, ILogger<UpdateWatchdogCommandHandler> logger)
    : BaseCommandHandler(serviceProvider, logger), IRequestHandler<UpdateWatchdogCommand>
{
    public Task<Unit> Handle(UpdateWatchdogCommand request, CancellationToken cancellationToken) => throw new NotImplementedException("Команду не реалізолвано.");
}
