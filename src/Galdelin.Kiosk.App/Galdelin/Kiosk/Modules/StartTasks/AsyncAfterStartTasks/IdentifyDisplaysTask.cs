/*
 * Reports display presence to the event log from IWindowManager.Monitors. _displayFound remembers
 * the last outcome on this instance. DisplayFound is written only on the first run that sees a
 * display or after a run that saw none, while DisplayNotFound is written on every run with zero
 * displays. Every run also logs a HardwareInfo entry with the count, such as display_count=2; for
 * two monitors. Nothing is caught, so an event log failure reaches the caller.
 */
using Galdelin.Kiosk.Common.Interfaces.Events;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Interfaces.AfterStartTasks;
using Galdelin.Kiosk.Interfaces.UI;
using Microsoft.Extensions.Logging;


namespace Galdelin.Kiosk.Modules.StartTasks.AsyncAfterStartTasks;

internal class IdentifyDisplaysTask : IAsyncAfterStartTask
{
    private readonly ILogger<IdentifyDisplaysTask> _logger;
    private readonly IWindowManager _windowManager;
    private readonly IEventLogService _eventLogService;

    /// <summary>
    /// Starts false, so the first run that finds a display always reports DisplayFound.
    /// </summary>
    private bool _displayFound = false;

    public IdentifyDisplaysTask(ILogger<IdentifyDisplaysTask> logger, IWindowManager windowManager, IEventLogService eventLogService)
    {
        _logger = logger;
        _windowManager = windowManager;
        _eventLogService = eventLogService;
    }

    public async Task RunTaskAsync(CancellationToken token = default)
    {
        var displays = _windowManager.Monitors;


        if (displays.Count == 0)
        {
            await _eventLogService.AddToEventLogAsync(EventSource.SYSTEM, EventCode.DisplayNotFound,
                "В системі не знайдено жодного дисплея!", token);

            _displayFound = false;
        }
        else if (!_displayFound) //Якщо дисплей був відсутній (або це перший запуск) і його знайдено.
        {
            await _eventLogService.AddToEventLogAsync(EventSource.SYSTEM, EventCode.DisplayFound, null, token);

            _displayFound = true;
        }

        await _eventLogService.AddToEventLogAsync(EventSource.SYSTEM, EventCode.HardwareInfo,
            $"display_count={displays.Count};",
            token);
    }

    public Task StopTaskAsync(CancellationToken token = default)
    {
        return Task.CompletedTask;
    }
}
