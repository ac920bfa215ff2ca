/*
 * Restarts the kiosk software on remote command once the default page is showing. The command
 * result is sent before ApplicationController.Restart is called.
 */
using Galdelin.Kiosk.Common.Interfaces.Waiters;
using Galdelin.Kiosk.Processing.Mediator.Requests;
using Galdelin.Kiosk.Utilities;
using MediatR;
using Microsoft.Extensions.Logging;

namespace Galdelin.Kiosk.Processing.Mediator.Handlers
{
    public class RestartSoftwareHandler : BaseCommandHandler,
        IRequestHandler<RestartSoftwareRequest>
    {
        private readonly IDefaultPageWaiter _pageWaiter;

        public RestartSoftwareHandler(IServiceProvider serviceProvider,
            ILogger<BaseCommandHandler> logger,
            IDefaultPageWaiter defaultPageWaiter) : base(serviceProvider, logger)
        {
            _pageWaiter = defaultPageWaiter;
        }

        public async Task<Unit> Handle(RestartSoftwareRequest request, CancellationToken cancellationToken)
        {
            // The restart is held off until the waiter completes. The cancellation token is passed
            // to this wait and nowhere else in the method.
            await _pageWaiter.WaitAsync(ct: cancellationToken);

            await SendCommandResult(request, cancellationToken);
            ApplicationController.Restart();

            // The ten-minute delay keeps Handle from returning after the restart has been
            // requested.
            await Task.Delay(TimeSpan.FromMinutes(10));
            return Unit.Value;
        }
    }
}
