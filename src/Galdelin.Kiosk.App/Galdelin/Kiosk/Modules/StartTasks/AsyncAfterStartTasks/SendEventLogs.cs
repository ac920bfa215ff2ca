/*
 * Startup task that records a settings-load-error event through MediatR when the settings manager
 * reports that settings did not initialize. It sends a single AddEventLogSafe request, and its
 * stop step does nothing.
 */
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Handlers.Objects.Requests.Kiosks;
using Galdelin.Kiosk.Interfaces.AfterStartTasks;
using MediatR;
using Microsoft.Extensions.Logging;
using SettingsConfig;

namespace Galdelin.Kiosk.Modules.StartTasks.AsyncAfterStartTasks;

public class SendEventLogs : IAsyncAfterStartTask
{
    protected readonly ILogger<SendEventLogs>   Logger;
    protected readonly IMediator                Mediator;
    protected readonly SettingsManager          SettingsManager;

    public SendEventLogs(ILogger<SendEventLogs> logger, IMediator mediator, SettingsManager settingsManager)
    {
        Logger          = logger;
        Mediator        = mediator;
        SettingsManager = settingsManager;
    }

    public async Task RunTaskAsync(CancellationToken token = default)
    {
        try
        {
            // The pattern "is false" matches only the value false, so the event is sent only when
            // initialization reported failure.
            if (SettingsManager.InitializedSuccess is false)
                await Mediator.Send(
                    new AddEventLogSafe(
                        EventSource.City24KioskServices,
                        EventCode.SettingsLoadError,
                        null,
                        false));
        }
        catch (Exception ex)
        {
            // A failure while sending is logged here rather than passed back to the runner.
            Logger.Error(ex);
        }
    }

    public Task StopTaskAsync(CancellationToken token = default) => Task.CompletedTask;
}
