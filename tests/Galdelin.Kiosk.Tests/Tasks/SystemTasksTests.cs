using Galdelin.Kiosk.Data.Handlers.Objects.Requests.Events;
using Galdelin.Kiosk.SystemTasks.Watchers;
using Galdelin.Kiosk.Tests.Utilities;
using Galdelin.Kiosk.Interfaces.Skins;
using Galdelin.Kiosk.Interfaces.Skins.Event;
using Interfaces.Skins;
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
