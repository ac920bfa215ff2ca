/*
 * Registers a handler for the remote command that moves bills from the payout unit to the stacker.
 * Handling that command always throws NotImplementedException.
 */
using Galdelin.Kiosk.Processing.Mediator.Requests;
using MediatR;
using Microsoft.Extensions.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Galdelin.Kiosk.Processing.Mediator.Handlers
{
    public class MoveBillsFromPayoutToStackerHandler : BaseCommandHandler, IRequestHandler<MoveBillsFromPayoutToStacker>
    {
        public MoveBillsFromPayoutToStackerHandler(IServiceProvider serviceProvider, ILogger<MoveBillsFromPayoutToStackerHandler> logger)
            : base(serviceProvider, logger)
        {
        }

        public Task<Unit> Handle(MoveBillsFromPayoutToStacker request, CancellationToken cancellationToken)
        {
            // Nothing here catches the exception or reports a result. It propagates to the
            // mediator caller.
            throw new NotImplementedException("Команду не реалізолвано.");
        }
    }
}
