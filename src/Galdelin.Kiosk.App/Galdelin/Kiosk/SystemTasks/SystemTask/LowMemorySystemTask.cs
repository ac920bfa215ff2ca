/*
 * System task that logs process and system RAM when it runs. It requests a system exit when
 * available memory drops below the configured limit and no payment is in progress. The limit, in
 * MB, is parsed from the task setting's Options string in Setup.
 */
using System;
using Galdelin.Kiosk.Common.Interfaces.Events;
using Galdelin.Kiosk.Common.Interfaces.Waiters;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Interfaces.DBus.Notifiers;
using Galdelin.Kiosk.SystemTasks.SystemTask.Base;
using Galdelin.Kiosk.Utilities.Hardware;
using Microsoft.Extensions.Logging;
using Garvifen.BusinessObjects.SystemEvent;
using System.Diagnostics;
using System.Threading.Tasks;
using Utilities;

namespace Galdelin.Kiosk.SystemTasks.SystemTask;

public class LowMemorySystemTask(ITimeChangeNotifier notifier,
                                 ILogger<LowMemorySystemTask> logger,
                                 IEventLogService eventLogService,
                                 IDefaultPageWaiter defaultPageWaiter)
    : SystemTaskBase(notifier, logger, defaultPageWaiter)
{
    private readonly IEventLogService _eventLogService = eventLogService;

    private readonly ComputerInfo _computerInfo = new();

    /// <summary>
    /// Set to false. PollMemory waits for the default page itself, with a 5-second timeout, and
    /// only when it has decided to exit.
    /// </summary>
    protected override bool NeedWaitDefaultPage => false;

    public int MemoryLimit { get; set; }

    protected override async Task EventStartedAsync()
    {
        await PollMemory();
    }

    private async Task PollMemory()
    {
        Logger.LogInformation($"Terminal.Dispatcher - виділений об'єм RAM для процесу - {(Process.GetCurrentProcess().WorkingSet64 / 1048576.0):N2} MB");

        try
        {
            var stats = _computerInfo.GetRamInfo();

            Logger.LogInformation(
                "Стан RAM пам'яті: Всього: {0} MB, Доступно: {1} MB, Використано: {2} MB ({3:F2}%)",
                stats.TotalMB, stats.AvailableMB, stats.UsedMB, stats.UsagePercent);

            // Example: with a limit of 500 and 420 MB available, the system exits unless a payment
            // is busy; with 600 MB it only logs. A limit of 0 never triggers, because an unsigned
            // value cannot be below 0.
            if (stats.AvailableMB < (ulong)MemoryLimit && !PaymentProcessing.IsBusy)
            {
                Logger.LogInformation("Перезавантаження комп'ютера по завданню LowMemory. Ліміт: {0} MB, доступно: {1} MB", MemoryLimit, stats.AvailableMB);
                // Order matters: wait for the default page, write the event log entry with a
                // timeout, then exit, so the record is written before the system goes down.
                await DefaultPageWaiter.WaitAsync(TimeSpan.FromSeconds(5), ct: Token);
                await _eventLogService.AddToEventLogWithTimeoutAsync(EventSource.SystemTaskLowMemory, EventCode.SystemTaskLowMemoryReason, "reason=LowRAMMemory", timeoutSeconds: 15);
                SystemController.ExitSystem(); // на кіосках де ми запускаємо контейнер, Core працює як windows service. Тому всі процеси дочірні нього будуть завершені. 
            }
        }
        catch (Exception e)
        {
            Logger.LogError(e, "Помилка при перевірці пам'яті");
        }
    }

    public override void Setup(SystemTaskSetting setting)
    {
        base.Setup(setting);
        // An empty or non-numeric Options string leaves memoryLimit at 0, because TryParse sets
        // its out value to 0 on failure.
        int.TryParse(setting.Options, out int memoryLimit);
        MemoryLimit = memoryLimit;
    }

    public override string ToString()
    {
        return "Перезавантаження через брак пам'яті";
    }
}
