/*
 * Startup task that sends a ValidateContent request through MediatR on a background thread and
 * returns at once, so the startup runner does not wait for validation.
 */
using Galdelin.Kiosk.Data.Handlers.Requests.Services;
using Galdelin.Kiosk.Interfaces.AfterStartTasks;
using MediatR;
using Microsoft.Extensions.Logging;

namespace Galdelin.Kiosk.Modules.StartTasks.AsyncAfterStartTasks;

internal class ValidateContentTask : IAsyncAfterStartTask
{
    private readonly ILogger<ValidateContentTask> _logger;
    private readonly IMediator                    _mediator;

    public ValidateContentTask(ILogger<ValidateContentTask> logger, IMediator mediator)
    {
        _logger   = logger;
        _mediator = mediator;
    }

    public Task RunTaskAsync(CancellationToken token = default)
    {
        // Виконуємо запуск валідації у фоні, щоб не стартати довгі задачі при запуску
        Task.Run(
            async () =>
            {
                try
                {
                    // The startup token is passed on, so cancelling it can keep the work from
                    // starting or stop the request. Failures are only logged, because nothing
                    // awaits this background work.
                    await _mediator.Send(new ValidateContent(), token);
                }
                catch (Exception ex)
                {
                    _logger.Error(ex);
                }
            },
            token);

        // Returning a completed task makes the runner treat this task as done while validation may
        // still be running.
        return Task.CompletedTask;
    }

    public Task StopTaskAsync(CancellationToken token = default) => Task.CompletedTask;
}
