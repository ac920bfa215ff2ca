/*
 * Shuts down the computer on server command. It first waits on IDefaultPageWaiter and then reports
 * the command result, since the process may not be able to report anything once shutdown starts.
 */
using Galdelin.Kiosk.Common.Interfaces.Waiters;
using Galdelin.Kiosk.Processing.Mediator.Requests;
using Galdelin.Kiosk.Utilities;
using MediatR;
using Microsoft.Extensions.Logging;

namespace Galdelin.Kiosk.Processing.Mediator.Handlers;

public class ShutdownOSHandler : BaseCommandHandler, IRequestHandler<ShutdownOSRequest>
{
    private readonly IDefaultPageWaiter _defaultPageWaiter;

    public ShutdownOSHandler(IServiceProvider serviceProvider, ILogger<ShutdownOSHandler> logger, IDefaultPageWaiter defaultPageWaiter) : base(serviceProvider, logger)
    {
        _defaultPageWaiter = defaultPageWaiter;
    }

    public async Task<Unit> Handle(ShutdownOSRequest request, CancellationToken cancellationToken)
    {
        Logger.LogInformation("Команда на вимкнення комп'ютера.");

        await _defaultPageWaiter.WaitAsync(ct: cancellationToken);

        await SendCommandResult(request, cancellationToken);

        ApplicationController.ShutdownOS();

        // This delay takes no cancellation token, so it always holds the handler for up to ten
        // minutes while the operating system shuts down.
        await Task.Delay(TimeSpan.FromMinutes(10));

        return Unit.Value;
    }
}
