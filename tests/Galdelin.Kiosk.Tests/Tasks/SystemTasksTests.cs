using Galdelin.Kiosk.App.BlazorApp.State.Implementations.UserActivity;
using Galdelin.Kiosk.Common.Interfaces.Waiters;
using Galdelin.Kiosk.Interfaces.DBus.Notifiers;
using Galdelin.Kiosk.Interfaces.UI.UserActivity;
using Galdelin.Kiosk.Data.Handlers.Objects.Requests.Events;
using Galdelin.Kiosk.SystemTasks.SystemTask;
using Galdelin.Kiosk.SystemTasks.Watchers;
using Galdelin.Kiosk.Tests.Utilities;
using Garvifen.BusinessObjects.SystemEvent;
using Galdelin.Kiosk.Interfaces.Skins;
using Galdelin.Kiosk.Interfaces.Skins.Event;
using Interfaces.Skins;
using Microsoft.Extensions.Logging.Abstractions;
using System.Collections.Concurrent;
using System.ComponentModel;
using Galdelin.Kiosk.Modules.SettingsConfig;
using SettingsConfig;

namespace Galdelin.Kiosk.Tests.Tasks;

/// <summary>
/// The system task dispatcher over the scheduled tasks of the settings, with the tasks registered
/// as AddSystemTasks registers them. Power actions reach the stand-ins of stubs/bin. The settings
/// files are shared by the process, so this runs in the settings' collection.
/// </summary>
[Collection("Settings")]
public class SystemTasksTests
{
    /// <summary>The kiosk's start page is always shown here.</summary>
    private class StartPageShown : IDefaultPageWaiter
    {
        public void Wait(TimeSpan? timeoutInterval = null, int pollingInterval = 5) { }
        public Task WaitAsync(TimeSpan? timeoutInterval = null, int pollingInterval = 5, CancellationToken ct = default) => Task.CompletedTask;
    }

    /// <summary>No skin is active, so none works offline.</summary>
    private class NoSkin : ISkinManager
    {
        public ISkin ActiveSkin => null;
        public string SkinCssClasses => string.Empty;
        public ConcurrentDictionary<string, ISkin> AvailableSkins { get; } = new();
        public event Func<SkinChangedEventArgs, Task> SkinChanged { add { } remove { } }
        public event PropertyChangedEventHandler PropertyChanged { add { } remove { } }
        public Task<bool> ChangeAndSaveSkinAsync(string skinName) => Task.FromResult(false);
        public ValueTask DisposeAsync() => ValueTask.CompletedTask;
    }

    [Fact]
    public async Task A_long_outage_suspends_the_kiosk_with_a_wake_up_alarm_and_a_short_one_does_nothing()
    {
        using var settingsManager = new SettingsManager();
        var network = settingsManager.Settings.NetworkSettings;
        (network.UseHibernationRestart, network.HibernationRestartTimeout, network.UseSuspendRestartMethod) = (true, 5, true);
        (network.RebootTimeout, network.UseBiosRestart) = (600, false);
        int before = StandIns.Lines().Length;

        using var shortOutage = new ConnectionBrokenWatcher(NullLogger<ConnectionBrokenWatcher>.Instance, settingsManager, new NoSkin());
        await shortOutage.Handle(new ConnectionBrokenEvent(DateTime.Now.AddMinutes(-4)), default);
        await Task.Delay(1500);
        await shortOutage.Handle(new ConnectionEstablishedEvent(DateTime.Now), default);
        Assert.DoesNotContain(StandIns.Lines().Skip(before), l => l.Contains("systemctl suspend"));

        using var longOutage = new ConnectionBrokenWatcher(NullLogger<ConnectionBrokenWatcher>.Instance, settingsManager, new NoSkin());
        await longOutage.Handle(new ConnectionBrokenEvent(DateTime.Now.AddMinutes(-6)), default);
        for (int i = 0; i < 50 && !StandIns.Lines().Skip(before).Contains("sudo -n systemctl suspend"); i++)
            await Task.Delay(100);
        string[] lines = StandIns.Lines().Skip(before).ToArray();
        Assert.Contains("sudo -n systemctl suspend", lines);
        long wakeUp = long.Parse(lines.Last(l => l.StartsWith("sudo -n rtcwake -m no -t ")).Split(' ').Last());
        Assert.InRange(wakeUp - DateTimeOffset.Now.ToUnixTimeSeconds(), 0, 12);
    }

    [Fact]
    public async Task Dispatcher_starts_the_enabled_tasks_adds_the_nightly_reboot_and_powers_off_on_schedule()
    {
        // The process's own settings: the dispatcher saves them, and a second manager's save would
        // reach the process's manager as an outside change, which can miss the restore below.
        SettingsManager settingsManager = SettingsManagerContainer.SettingsManager;
        SystemTaskSetting[] saved = settingsManager.Settings.SystemTaskSettings.Settings;
        double now = DateTime.Now.TimeOfDay.TotalMinutes;
        settingsManager.Settings.SystemTaskSettings.Settings =
        [
            new() { EventType = SystemEventType.Shutdown, EventStartType = SystemEventStartType.Periodic, BeginTime = 0.02, IsEnabled = true },
            new() { EventType = SystemEventType.Hibernate, EventStartType = SystemEventStartType.Interval, BeginTime = now - 1, EndTime = now + 1, IsEnabled = true },
            new() { EventType = SystemEventType.Suspend, EventStartType = SystemEventStartType.Interval, BeginTime = now - 1, EndTime = now + 1, IsEnabled = false },
        ];
        int before = StandIns.Lines().Length;
        DateTime windowEnd = DateTime.Now.AddMinutes(1);

        using (ServiceProvider provider = new ServiceCollection().AddLogging()
                   .AddSingleton(settingsManager)
                   .AddSingleton<ITimeChangeNotifier, TimeChangeNotifier>()
                   .AddSingleton<IDefaultPageWaiter, StartPageShown>()
                   .AddSingleton<IUserActivityService, UserActivityTracker>()
                   .AddTransient<HibernateSystemTask>().AddTransient<LowMemorySystemTask>().AddTransient<RebootOnNoClickTask>()
                   .AddTransient<ScreenTurnOffSystemTask>().AddTransient<ShutdownSystemTask>().AddTransient<SuspendSystemTask>()
                   .AddTransient<RebootSystemTask>()
                   .AddSingleton<SystemTaskDispatcher>()
                   .BuildServiceProvider())
        {
            provider.GetRequiredService<SystemTaskDispatcher>().RunTask();
            for (int i = 0; i < 100 && StandIns.Lines().Skip(before).Count(l => l == "sudo -n systemctl poweroff -f") < 2; i++)
                await Task.Delay(100);
        }

        try
        {
            string[] lines = StandIns.Lines().Skip(before).ToArray();
            // The periodic shutdown fires every 1.2 s; the hibernation window is open, so it
            // hibernates at once with the wake-up alarm at the window's end.
            Assert.True(lines.Count(l => l == "sudo -n systemctl poweroff -f") >= 2);
            Assert.Contains("sudo -n systemctl hibernate", lines);
            long wakeUp = lines.Where(l => l.StartsWith("sudo -n rtcwake -m no -t ")).Select(l => long.Parse(l.Split(' ').Last())).Last();
            Assert.InRange(wakeUp, new DateTimeOffset(windowEnd).ToUnixTimeSeconds() - 5, new DateTimeOffset(windowEnd).ToUnixTimeSeconds() + 5);
            Assert.DoesNotContain(lines, l => l.Contains("systemctl suspend") || l.Contains("systemctl reboot"));
            // The nightly reboot at 03:00 is added to the settings when it is missing.
            SystemTaskSetting reboot = Assert.Single(settingsManager.Settings.SystemTaskSettings.Settings, s => s.EventType == SystemEventType.Reboot);
            Assert.Equal((SystemEventStartType.Daily, 180d, true), (reboot.EventStartType, reboot.BeginTime, reboot.IsEnabled));
        }
        finally
        {
            settingsManager.Settings.SystemTaskSettings.Settings = saved;
            settingsManager.Save();
        }
    }
}
