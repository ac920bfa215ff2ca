/*
 * Restarts the computer on remote command. It waits until the terminal is back on its default
 * page, reports the command as done, and then asks ApplicationController to restart the OS.
 */
using Galdelin.Kiosk.Common.Interfaces.Waiters;
using Galdelin.Kiosk.Processing.Mediator.Requests;
using Galdelin.Kiosk.Utilities;
using MediatR;
using Microsoft.Extensions.Logging;

namespace Galdelin.Kiosk.Processing.Mediator.Handlers
{
    public class RestartOSHandler : BaseCommandHandler,
        IRequestHandler<RestartOSRequest>
    {
        private readonly IDefaultPageWaiter _defaultPageWaiter;

        public RestartOSHandler(IServiceProvider serviceProvider,
            ILogger<RestartOSHandler> logger,
            IDefaultPageWaiter defaultPageWaiter) : base(serviceProvider, logger)
        {
            _defaultPageWaiter = defaultPageWaiter;
        }

        public async Task<Unit> Handle(RestartOSRequest request, CancellationToken cancellationToken)
        {
            await _defaultPageWaiter.WaitAsync(ct: cancellationToken);

            Logger.LogInformation("Команда на перезавантаження комп'ютера.");
            // The result is sent before RestartOS is called; after that call the handler sends
            // nothing.
            await SendCommandResult(request, cancellationToken);
            ApplicationController.RestartOS();

            // Keeps Handle from returning for ten minutes while the restart proceeds. No token is
            // passed here, so cancellation does not shorten this wait.
            await Task.Delay(TimeSpan.FromMinutes(10));
            return Unit.Value;
        }
    }
}
