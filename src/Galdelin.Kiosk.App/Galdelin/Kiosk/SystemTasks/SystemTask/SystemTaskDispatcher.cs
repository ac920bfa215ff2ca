/*
 * Builds and starts the system tasks from saved settings, once after application start and again
 * on each terminal activity update notification. Each dispatch runs on a pool thread. It first
 * aborts the timers of the tasks from the previous dispatch and clears the list. It then makes
 * sure the default tasks exist in the settings, resolves one task per enabled setting from the
 * service provider, configures it and starts each task in turn.
 */
using Galdelin.Kiosk.Data.Handlers.Objects.Requests.Events;
using Galdelin.Kiosk.Interfaces.AfterStartTasks;
using Galdelin.Kiosk.SystemTasks.SystemTask.Base;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Garvifen.BusinessObjects.SystemEvent;

namespace Galdelin.Kiosk.SystemTasks.SystemTask;

public class SystemTaskDispatcher : IAfterStartTask, INotificationHandler<TerminalActivityUpdatedEvent>
{
    protected readonly ILogger<SystemTaskDispatcher> Logger;
    protected readonly IServiceProvider ServiceProvider;
    protected readonly SettingsConfig.SettingsManager SettingsManager;
    protected SettingsConfig.Settings Settings => SettingsManager.Settings;
    protected SettingsConfig.Sections.SystemEventSettings SystemTaskSettings => Settings.SystemTaskSettings;

    /// <summary>
    /// Holds the tasks from the last dispatch; the next dispatch aborts them and replaces them.
    /// </summary>
    private readonly List<SystemTaskBase> Events = new();

    private readonly object EventsLock = new();

    private int DispatchGeneration;
    
    public SystemTaskDispatcher(ILogger<SystemTaskDispatcher> logger, SettingsConfig.SettingsManager settingsManager, IServiceProvider serviceProvider)
    {
        Logger = logger;
        SettingsManager = settingsManager;
        ServiceProvider = serviceProvider;
    }

    /// <summary>
    /// Returns at once while the work runs in the background. The token is checked before each
    /// start and is also passed to Task.Run, so a token that is already cancelled skips the whole
    /// run.
    /// </summary>
    public void Dispatch(CancellationToken cancellationToken = default)
        {
            Task.Run(async () =>
            {
                // Abort must come before Clear, otherwise the old tasks' timers would keep firing
                // with no reference left to stop them.
                List<SystemTaskBase> events;
                int generation;
                lock (EventsLock)
                {
                    AbortCurrentEvents();
                    PrepareTasks();
                    events = Events.ToList();
                    generation = ++DispatchGeneration;
                }

                foreach (SystemTaskBase o in events)
                {
                    if (cancellationToken.IsCancellationRequested || generation != Volatile.Read(ref DispatchGeneration))
                        return;
                    
                    Logger.LogInformation("Запуск завдання: {0}", o);
                    // Starts are awaited one after another. A task already inside its window runs
                    // its start action here, including the start-screen wait, so later tasks start
                    // only after it finishes.
                    await o.StartEventAsync();
                }
            }, cancellationToken);
        }

        
    private void AbortCurrentEvents()
    {
        foreach (SystemTaskBase watcher in Events)
        {
            watcher.Abort();
        }
    }
    
    private void PrepareTasks()
    {
        Logger.LogInformation("Підготовка завдань для виконання");
        Events.Clear();
        // Runs before the settings are read, so defaults written into the settings are included in
        // this same pass.
        SetDefaultTasks();
        
        var settings = SystemTaskSettings?.Settings;
        if (settings == null)
            return;

        // Disabled settings get no task object at all.
        foreach (var task in settings.Where(o => o.IsEnabled))
		{
			SystemTaskBase systemTask = null;
			// Event types not listed here leave systemTask null and are skipped.
			switch (task.EventType)
			{
				case SystemEventType.Suspend:
					systemTask = ServiceProvider.GetRequiredService<SuspendSystemTask>();
					break;
				case SystemEventType.Hibernate:
					systemTask = ServiceProvider.GetRequiredService<HibernateSystemTask>();
					break;
				case SystemEventType.Shutdown:
					systemTask = ServiceProvider.GetRequiredService<ShutdownSystemTask>();
					break;
				case SystemEventType.ScreenOff:
					systemTask = ServiceProvider.GetRequiredService<ScreenTurnOffSystemTask>();
					break;
				case SystemEventType.LowMemory:
					systemTask = ServiceProvider.GetRequiredService<LowMemorySystemTask>();
					break;
				case SystemEventType.RebootWithoutClick:
					systemTask = ServiceProvider.GetRequiredService<RebootOnNoClickTask>();
					break;
				case SystemEventType.Reboot:
					systemTask = ServiceProvider.GetRequiredService<RebootSystemTask>();
					break;
			}

			if (systemTask != null)
			{
				// Setup must run before the task is started, because StartEventAsync depends on
				// the start type, times and enabled flag that Setup fills in.
				systemTask.Setup(task);
				Events.Add(systemTask);
			}
		}
    }

    public Task Handle(TerminalActivityUpdatedEvent notification, CancellationToken cancellationToken)
    {
        Logger.LogInformation("Перезапуск системних таймерів.");
        // No token is passed, so a dispatch started by a notification cannot be cancelled.
        Dispatch();
        return Task.CompletedTask;
    }

    public void RunTask()
    {
        Dispatch();
    }

    /// <summary>
    /// Does nothing, so running tasks keep their timers after this call.
    /// </summary>
    public void StopTask()
    {
    }

    
    
    /// <summary>
    /// BeginTime is stored in minutes since midnight: 3 hours becomes 180, which Setup turns back
    /// into 03:00.
    /// </summary>
    private static SystemTaskSetting DefaultRebootSystemTask = new()
    {
        EventType = SystemEventType.Reboot,
        EventStartType = SystemEventStartType.Daily,
        IsEnabled = true,
        BeginTime = new TimeSpan(3, 0, 0).TotalMinutes
    };
    
    private static SystemTaskSetting[] DefaultSystemTaskSettings =
    [
        DefaultRebootSystemTask
    ];
    
    private void SetDefaultTasks()
    {
        try
        {
            // With no section at all, nothing is added and nothing is saved.
            if (SystemTaskSettings == null)
            {
                Logger.LogWarning("Неможливо встановити дефолтні системні завдання, бо SystemTaskSettings == null");
                return;
            }

            if (SystemTaskSettings.Settings == null)
            {
                // Returns before Save, so this branch does not persist the defaults.
                SystemTaskSettings.Settings = DefaultSystemTaskSettings;
                Logger.LogInformation("Ініціалізовано масив із дефолтними системними завданнями");
                return;
            }

            var existing = SystemTaskSettings.Settings.ToList();

            foreach (var defaultTask in DefaultSystemTaskSettings)
            {
                // A default is added only when no setting of the same event type exists, even a
                // disabled one, so a reboot task the user disabled stays disabled.
                if (!existing.Any(o => o.EventType == defaultTask.EventType))
                {
                    existing.Add(defaultTask);
                    Logger.LogInformation($"Додано дефолтне завдання: {defaultTask.EventType}");
                }
            }

            SystemTaskSettings.Settings = existing.ToArray();
            // Reached on every dispatch once settings exist, even when nothing was added.
            SettingsManager.Save();
        }
        catch (Exception e)
        {
            // Errors are only logged, and PrepareTasks carries on with whatever settings are in
            // place.
            Logger.LogError(e, "Помилка при встановленні дефолтних системних завдань");
        }
    }
}
