using Galdelin.Kiosk.AdvertisementPlayer.Services.Ads;
using Galdelin.Kiosk.App;
using Galdelin.Kiosk.Common.Notifications;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Handlers.Objects.Requests.Events;
using Galdelin.Kiosk.Interfaces.DB;
using Galdelin.Kiosk.Interfaces.UI;
using Galdelin.Kiosk.Modules.LocalStorage;
using Galdelin.Kiosk.Modules.SettingsConfig;
using Galdelin.Kiosk.Processing.Certificates.Common.Implementations;
using Galdelin.Kiosk.Tests.Api;
using Galdelin.Kiosk.Tests.Services;
using Galdelin.Kiosk.Tests.Utilities;
using Galdelin.KioskConsts.PathData;
using Garvifen.BusinessObjects.Ad;
using Garvifen.BusinessObjects.Media;
using Garvifen.BusinessObjects.SystemEvent;
using Interfaces.Certificates;
using Interfaces.DB;
using Interfaces;
using MediatR;
using SettingsConfig.Sections;
using SettingsConfig;

namespace Galdelin.Kiosk.Tests.Tasks;

/// <summary>
/// The start tasks, the system tasks and the ad player as the program's start runs them
/// (AddStartTasks, AddSystemTasks, AddAdvertisementPlayer, Program.StartAsync with the window). The
/// start reads kiosk.db, whose key comes from the certificate store, and writes the user's shell
/// profile (the test's own HOME), so these run in the store's collection, alone.
/// </summary>
[Collection(CertificateStoreCollection.Name)]
public class TasksStartTests
{
    [Fact]
    public async Task Program_start_checks_the_hardware_runs_the_start_tasks_and_installs_the_watchdog_units()
    {
        string root = TestPaths.NewRoot();
        var (window, calls) = AdPlayerTests.TwoMonitorWindow.Create();
        WebApplication app = Program.BuildApp(TestPaths.Args(root, TestPaths.FreeUrl()), () => window);
        string oldLog = Path.Combine(PathHelper.LogPath, "app-1-20200101.log");
        File.WriteAllText(oldLog, "old");
        File.SetLastWriteTimeUtc(oldLog, DateTime.UtcNow.AddYears(-3));
        int before = StandIns.Lines().Length;
        // The environment task writes its block into the user's shell profile: the test's own.
        string home = Environment.GetEnvironmentVariable("HOME");
        Environment.SetEnvironmentVariable("HOME", root);
        File.WriteAllText(Path.Combine(root, ".bashrc"), "# the user's\n");
        try
        {
            await Program.StartAsync(app);
            for (int i = 0; i < 600 && !StandIns.Lines().Skip(before).Any(l => l.EndsWith("systemctl enable --now dotnet-watchdog.timer")); i++)
                await Task.Delay(100);
            string[] lines = StandIns.Lines().Skip(before).ToArray();

            // The hardware check recorded the machine; the display check asked the window for its
            // monitors (its event-log entry waits on the events sender of the payments' area).
            await using (var context = await app.Services.GetRequiredService<Galdelin.Kiosk.Data.Repository.Context.Factory.IKioskDbContextFactory>().CreateDbContextAsync())
            {
                Assert.Contains(context.KioskDevices.ToList(), d => d.Type == Galdelin.Kiosk.Data.Enums.DeviceType.CPU);
            }
            Assert.Contains("get_Monitors()", calls.Calls);
            Assert.False(File.Exists(oldLog));
            Assert.Contains("GDK_CORE_DEVICE_EVENTS", File.ReadAllText(Path.Combine(root, ".bashrc")));
            Assert.Contains(lines, l => l.StartsWith("sudo ") && l.Contains("cp -f") && l.EndsWith("\"/usr/local/bin/dotnet-watchdog.sh\""));
            Assert.Contains(lines, l => l.EndsWith("chmod +x \"/usr/local/bin/dotnet-watchdog.sh\""));
            Assert.Contains(lines, l => l.EndsWith("\"/etc/systemd/system/dotnet-watchdog.service\""));
            Assert.Contains(lines, l => l.EndsWith("\"/etc/systemd/system/dotnet-watchdog.timer\""));
            Assert.Contains(lines, l => l.EndsWith("systemctl enable --now dotnet-watchdog.timer"));
            Assert.Contains(lines, l => l.EndsWith("sysctl -p /etc/sysctl.d/90-kiosk-writeback.conf"));
            Assert.Contains(lines, l => l.EndsWith("systemctl restart systemd-journald"));
        }
        finally
        {
            Environment.SetEnvironmentVariable("HOME", home);
            await app.StopAsync();
        }
    }

    [Fact]
    public async Task Program_start_dispatches_the_scheduled_power_actions_and_a_settings_notice_replaces_them()
    {
        string root = TestPaths.NewRoot();
        var (window, _) = AdPlayerTests.TwoMonitorWindow.Create();
        WebApplication app = Program.BuildApp(TestPaths.Args(root, TestPaths.FreeUrl()), () => window);
        SettingsManager settingsManager = SettingsManagerContainer.SettingsManager;
        SystemTaskSetting[] saved = settingsManager.Settings.SystemTaskSettings.Settings;
        double now = DateTime.Now.TimeOfDay.TotalMinutes;
        DateTime windowEnd = DateTime.Now.AddMinutes(1);
        settingsManager.Settings.SystemTaskSettings.Settings =
        [
            new() { EventType = SystemEventType.Shutdown, EventStartType = SystemEventStartType.Periodic, BeginTime = 0.02, IsEnabled = true },
            new() { EventType = SystemEventType.Suspend, EventStartType = SystemEventStartType.Interval, BeginTime = now - 1, EndTime = now + 1, IsEnabled = true },
            new() { EventType = SystemEventType.Hibernate, EventStartType = SystemEventStartType.Interval, BeginTime = now - 1, EndTime = now + 1, IsEnabled = false },
        ];
        settingsManager.Save();
        int before = StandIns.Lines().Length;
        string home = Environment.GetEnvironmentVariable("HOME");
        Environment.SetEnvironmentVariable("HOME", root);
        try
        {
            await Program.StartAsync(app);
            for (int i = 0; i < 100 && StandIns.Lines().Skip(before).Count(l => l == "sudo -n systemctl poweroff -f") < 2; i++)
                await Task.Delay(100);
            string[] lines = StandIns.Lines().Skip(before).ToArray();

            // The periodic shutdown fires every 1.2 s; the suspend window is open, so it suspends at
            // once; the disabled hibernation does nothing.
            Assert.True(lines.Count(l => l == "sudo -n systemctl poweroff -f") >= 2);
            Assert.Contains("sudo -n systemctl suspend", lines);
            Assert.DoesNotContain(lines, l => l.Contains("systemctl hibernate"));
            // The wake-up alarm is set at the suspend window's end; the nightly reboot at 03:00 is
            // added to the settings when it is missing.
            long wakeUp = lines.Where(l => l.StartsWith("sudo -n rtcwake -m no -t ")).Select(l => long.Parse(l.Split(' ').Last())).Last();
            Assert.InRange(wakeUp, new DateTimeOffset(windowEnd).ToUnixTimeSeconds() - 5, new DateTimeOffset(windowEnd).ToUnixTimeSeconds() + 5);
            SystemTaskSetting reboot = Assert.Single(settingsManager.Settings.SystemTaskSettings.Settings, s => s.EventType == SystemEventType.Reboot);
            Assert.Equal((SystemEventStartType.Daily, 180d, true), (reboot.EventStartType, reboot.BeginTime, reboot.IsEnabled));

            // The server's new terminal activity settings come with their notice: the old timers
            // stop, so no more power-offs.
            settingsManager.Settings.SystemTaskSettings.Settings = [];
            settingsManager.Save();
            await app.Services.GetRequiredService<IMediator>().Publish(new TerminalActivityUpdatedEvent());
            await Task.Delay(1000);
            int after = StandIns.Lines().Length;
            await Task.Delay(2500);
            Assert.DoesNotContain(StandIns.Lines().Skip(after), l => l.Contains("poweroff"));
        }
        finally
        {
            Environment.SetEnvironmentVariable("HOME", home);
            // The dispatcher keeps its timers past the host's stop: a failed run must not leave the
            // periodic shutdown running into the next test.
            settingsManager.Settings.SystemTaskSettings.Settings = [];
            await app.Services.GetRequiredService<IMediator>().Publish(new TerminalActivityUpdatedEvent());
            await Task.Delay(500);
            settingsManager.Settings.SystemTaskSettings.Settings = saved;
            settingsManager.Save();
            await app.StopAsync();
        }
    }

    [Fact]
    public async Task Program_start_uploads_the_settings_file_when_the_server_asks_for_it_again_on_each_change_and_backs_it_up()
    {
        const int kioskId = 4713;
        var server = await ProcessingStandIn.StartAsync();
        CertificateStoreCollection.ImportKiosk(kioskId);
        string root = TestPaths.NewRoot();
        var (window, _) = AdPlayerTests.TwoMonitorWindow.Create();
        WebApplication app = Program.BuildApp([.. TestPaths.Args(root, TestPaths.FreeUrl()), $"--ApiOptions:Hosts:0={server.ApiUrl}"], () => window);
        await app.Services.GetRequiredService<IDBKioskProperties>().UpdateKioskPropertyAsync(KioskPropertyKeys.UploadSettingsFileToHO, "1");
        StorageManager storage = StorageManagerContainer.StorageManager;
        storage.Storage.Settings.SetValue("LastBackupSettingsTime", DateTime.Now.AddDays(-2));
        storage.Storage.Settings.RemoveValue("SettingsBackup");
        const string route = "KioskConfig/SendKioskConfig";
        string home = Environment.GetEnvironmentVariable("HOME");
        Environment.SetEnvironmentVariable("HOME", root);
        try
        {
            await Program.StartAsync(app);
            for (int i = 0; i < 100 && (await server.ReceivedAsync(route)).Length < 1; i++)
                await Task.Delay(100);
            // (The start's own settings saves, such as the dispatcher's default tasks, may send it
            // again.)
            int sent = (await server.ReceivedAsync(route)).Length;
            Assert.True(sent >= 1);
            // A day after the last backup, the start keeps a copy of the settings in local storage.
            Assert.False(string.IsNullOrEmpty(storage.Storage.Settings.GetValue<string>("SettingsBackup")));
            Assert.True(storage.Storage.Settings.Value<DateTime>("LastBackupSettingsTime") > DateTime.Now.AddMinutes(-1));

            // The service engineer changes a setting: the file goes up again.
            SettingsManager settings = SettingsManagerContainer.SettingsManager;
            settings.Settings.UISettings.WideFormatMonitor = !settings.Settings.UISettings.WideFormatMonitor;
            await Task.Delay(500);
            sent = (await server.ReceivedAsync(route)).Length;
            settings.Save();
            for (int i = 0; i < 100 && (await server.ReceivedAsync(route)).Length <= sent; i++)
                await Task.Delay(100);
            Assert.True((await server.ReceivedAsync(route)).Length > sent);
            settings.Settings.UISettings.WideFormatMonitor = !settings.Settings.UISettings.WideFormatMonitor;
            settings.Save();
        }
        finally
        {
            Environment.SetEnvironmentVariable("HOME", home);
            await server.DisposeAsync();
            await app.StopAsync();
            CertificateStoreCollection.Clear(app.Services.GetRequiredService<ICertificateAccessor>());
        }
    }

    [Fact]
    public async Task Started_program_shows_banners_from_the_database_reloads_them_on_notice_and_opens_the_ad_window()
    {
        var (window, calls) = AdPlayerTests.TwoMonitorWindow.Create();
        string url = TestPaths.FreeUrl();
        WebApplication app = Program.BuildApp(TestPaths.Args(TestPaths.NewRoot(), url), () => window);
        UISettings ui = SettingsManagerContainer.SettingsManager.Settings.UISettings;
        bool enabled = ui.AdvertisementPlayerEnabled;
        // The server's campaigns as the ad commands store them: one banner's picture is in the
        // content folder, the other's is not.
        string catalog = "ads-" + Guid.NewGuid().ToString("N");
        Directory.CreateDirectory(Path.Combine(PathHelper.ContentPath, catalog));
        File.WriteAllBytes(Path.Combine(PathHelper.ContentPath, catalog, "shown.png"), [1]);
        TerminalAd Stored(int id, AdPlace place, string picture)
        {
            TerminalAd ad = AdPlayerTests.Campaign(id, 10, places: place);
            ad.Data[0].Image = new TerminalMultimedia { MultimediaId = id, MultimediaTypeId = 1, MultimediaCatalog = catalog, MultimediaName = picture };
            return ad;
        }
        var ads = app.Services.GetRequiredService<IDbAdManager>();
        var properties = app.Services.GetRequiredService<IDBKioskProperties>();
        var mediator = app.Services.GetRequiredService<IMediator>();
        await ads.UpdateAdsAsync([Stored(1, AdPlace.ScreenSaver, "shown.png"), Stored(2, AdPlace.SummaryPageTop, "missing.png")]);
        await properties.UpdateKioskPropertyAsync(KioskPropertyKeys.IsAdEnabled, "1");
        try
        {
            ui.AdvertisementPlayerEnabled = true;
            SettingsManagerContainer.SettingsManager.Save();
            await Program.StartAsync(app);
            window.SwitchToMainWindow(url + "/");
            var provider = app.Services.GetRequiredService<IAdProvider>();

            // Loaded once the host runs; the banner without its picture is left out.
            Assert.Equal(10, provider.Get(AdPlace.ScreenSaver, null)?.AdDataId);
            Assert.False(provider.ContainsAdFor(AdPlace.SummaryPageTop, null));
            // A campaign the server adds reaches the banners with its notice.
            await ads.UpdateAdsAsync([Stored(3, AdPlace.ValidationWindow, "shown.png")]);
            Assert.False(provider.ContainsAdFor(AdPlace.ValidationWindow, null));
            await mediator.Publish(new AdsUpdated());
            Assert.Equal(30, provider.Get(AdPlace.ValidationWindow, null)?.AdDataId);
            // Ads switched off in the kiosk's properties: no banner at all.
            await properties.UpdateKioskPropertyAsync(KioskPropertyKeys.IsAdEnabled, "0");
            await mediator.Publish(new KioskPropertiesUpdated());
            Assert.False(provider.ContainsAdFor(AdPlace.ScreenSaver, null));

            // The player's window opens on the ad monitor after the switch to the main window, and
            // closes when the service engineer turns the player off.
            for (int i = 0; i < 150 && !calls.Calls.Contains("ShowAdPlayerWindow(2)"); i++)
                await Task.Delay(100);
            Assert.Contains("ShowAdPlayerWindow(2)", calls.Calls);
            ui.AdvertisementPlayerEnabled = false;
            Assert.Contains("CloseAdPlayerWindow(5000)", calls.Calls);
        }
        finally
        {
            ui.AdvertisementPlayerEnabled = enabled;
            SettingsManagerContainer.SettingsManager.Save();
            await app.StopAsync();
        }
    }
}
