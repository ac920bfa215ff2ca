using Galdelin.Kiosk.Data.Handlers.Objects.Requests.Events;
using Galdelin.Kiosk.Interfaces.DBus.Notifiers;
using Galdelin.Kiosk.SystemTasks.SystemTask.Base;
using Galdelin.Kiosk.SystemTasks.Watchers;
using Galdelin.Kiosk.Tests.Utilities;
using Galdelin.Kiosk.Interfaces.Skins;
using Galdelin.Kiosk.Interfaces.Skins.Event;
using Interfaces.Skins;
using Garvifen.BusinessObjects.SystemEvent;
using Microsoft.Extensions.Logging.Abstractions;
using System.Collections.Concurrent;
using System.ComponentModel;
using SettingsConfig;

namespace Galdelin.Kiosk.Tests.Tasks;

/// <summary>
/// The watcher of a broken connection (AddSystemTasks), whose power actions reach the stand-ins of
/// stubs/bin; TasksStartTests runs the dispatcher from the program's start. The settings files are
/// shared by the process, so this runs in the settings' collection.
/// </summary>
[Collection("Settings")]
public class SystemTasksTests
{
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

    /// <summary>The clock is never changed.</summary>
    private class NoTimeChange : ITimeChangeNotifier
    {
        public event EventHandler TimeChanged { add { } remove { } }
    }

    /// <summary>A system task that only tells when its window starts and ends.</summary>
    private class WindowTask() : SystemTaskBase(new NoTimeChange(), NullLogger<SystemTaskBase>.Instance, null)
    {
        public readonly TaskCompletionSource Started = new(TaskCreationOptions.RunContinuationsAsynchronously);
        public readonly TaskCompletionSource Finished = new(TaskCreationOptions.RunContinuationsAsynchronously);
        protected override bool NeedWaitDefaultPage => false;
        protected override Task EventStartedAsync() { Started.TrySetResult(); return Task.CompletedTask; }
        protected override Task EventFinishedAsync() { Finished.TrySetResult(); return Task.CompletedTask; }
    }

    [Fact]
    public async Task A_window_past_midnight_entered_before_its_end_finishes_at_its_end()
    {
        // A window from an hour after its end to its end the next day (as 22:00-06:00 entered at
        // 05:00): the task starts at once and its window ends two seconds later, not a day later.
        TimeSpan now = DateTime.Now.TimeOfDay;
        using var task = new WindowTask
        {
            EventStartType = SystemEventStartType.Interval, IsEnabled = true,
            EndTime = now + TimeSpan.FromSeconds(2), BeginTime = now + TimeSpan.FromHours(1),
        };
        await task.StartEventAsync();
        await task.Started.Task.WaitAsync(TimeSpan.FromSeconds(1));
        await task.Finished.Task.WaitAsync(TimeSpan.FromSeconds(10));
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
}
