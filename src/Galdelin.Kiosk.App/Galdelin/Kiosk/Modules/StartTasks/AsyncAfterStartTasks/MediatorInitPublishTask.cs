/*
 * Publishes MedatorInitializedEvent once after start-up so every MediatR notification handler for
 * it runs; any exception from them is passed to _logger.Error instead of failing start-up.
 */
using Galdelin.Kiosk.Data.Handlers.Objects.Requests.Events;
using Galdelin.Kiosk.Interfaces.AfterStartTasks;
using MediatR;
using Microsoft.Extensions.Logging;

namespace Galdelin.Kiosk.Modules.StartTasks.AsyncAfterStartTasks;

internal class MediatorInitPublishTask(ILogger<MediatorInitPublishTask> logger, IMediator mediator)
    : IAsyncAfterStartTask
{
    private readonly ILogger<MediatorInitPublishTask> _logger = logger;
    private readonly IMediator _mediator = mediator;

    public async Task RunTaskAsync(CancellationToken token = default)
    {
        try
        {
            // CancellationToken.None is passed, so cancelling the start-up token does not cancel
            // the publish.
            await _mediator.Publish(new MedatorInitializedEvent(), CancellationToken.None);
        }
        catch (Exception e)
        {
            _logger.Error(e);
        }
    }

    public Task StopTaskAsync(CancellationToken token = default)
    {
        return Task.CompletedTask;
    }
}
