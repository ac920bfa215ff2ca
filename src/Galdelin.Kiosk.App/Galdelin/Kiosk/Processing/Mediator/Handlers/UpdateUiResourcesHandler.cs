/*
 * Handles the UI-resources command by always throwing NotImplementedException. Nothing is changed,
 * and no command result is sent from this handler.
 */
using Galdelin.Kiosk.Processing.Mediator.Requests;
using MediatR;
using Microsoft.Extensions.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Galdelin.Kiosk.Processing.Mediator.Handlers;

public class UpdateUiResourcesHandler(IServiceProvider serviceProvider, ILogger<UpdateUiResourcesHandler> logger)
    : BaseCommandHandler(serviceProvider, logger), IRequestHandler<UpdateUiResources>
{
    public Task<Unit> Handle(UpdateUiResources request, CancellationToken cancellationToken)
    {
        throw new NotImplementedException("Команду не реалізолвано.");
    }
}
