/*
 * Handles the StopApp request by always throwing from Handle. Any StopApp request therefore faults
 * for its sender, and this handler never sends a command result.
 */
using System.Diagnostics.CodeAnalysis;
using Galdelin.Kiosk.Processing.Mediator.Requests;
using MediatR;
using Microsoft.Extensions.Logging;

namespace Galdelin.Kiosk.Processing.Mediator.Handlers;

public class StopAppHandler : BaseCommandHandler, IRequestHandler<StopApp>
{
    public StopAppHandler(IServiceProvider serviceProvider, ILogger<StopAppHandler> logger) : base(serviceProvider, logger)
    {
    }

    public Task<Unit> Handle(StopApp request, CancellationToken cancellationToken)
    {
        throw new NotImplementedException("Команда не реалізолвана.");
    }
}
