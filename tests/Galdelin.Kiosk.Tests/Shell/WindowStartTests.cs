using System.Diagnostics;
using System.Text;
using Galdelin.Kiosk.Modules.SettingsConfig;
using Galdelin.Kiosk.Tests.Payments;
using SettingsConfig;

namespace Galdelin.Kiosk.Tests.Shell;

/// <summary>
/// The program as the README starts it: Main with the window stand-in (-p:PhotinoStandIn=true,
/// built here from a clean copy of the sources) on a virtual display. The stand-in's browser is Chromium
/// behind a script that writes down each page the window opens.
/// </summary>
[Collection("Window")]
public class WindowStartTests
{
    private static readonly string Repo = FindRepo();
    private static readonly Lazy<string> StandInApp = new(BuildWithStandIn);
    /// <summary>The ad player's page, at the address the window manager opens it.</summary>
    private const string Player = "http://localhost:5000/blazor/player";

    [Fact]
    public async Task Main_shows_the_initialize_page_then_the_app_and_the_ad_player_on_the_other_monitor_and_a_closed_window_stops_the_host_through_the_coordinator()
    {
        string root = TestPaths.NewRoot();
        string url = TestPaths.FreeUrl();
        string browserLog = Path.Combine(root, "browser.log");
        // The service engineer has the ad player on (service menu, settings).
        SettingsManager settings = SettingsManagerContainer.SettingsManager;
        settings.Settings.UISettings.AdvertisementPlayerEnabled = true;
        settings.Save();
        using Display display = new();
        using Process kiosk = StartKiosk(root, url, display.Name, browserLog, out StringBuilder output);
        try
        {
            await Until(() => Pages(browserLog).Contains(Player), kiosk);
            // The address the window got sends it to the skin's start page.
            using (var http = new HttpClient())
            {
                HttpResponseMessage start = await http.GetAsync(url + "/");
                Assert.True(start.IsSuccessStatusCode);
                // (the cash desk's own start page when the kiosk works as a cash desk)
                Assert.Matches($"^{url}/blazor/(CashDesk/)?UIStart$", start.RequestMessage.RequestUri.ToString());
            }
            // The kiosk's user (or its service engineer) closes the window.
            Process.Start("pkill", ["-TERM", "-f", $"user-data-dir={root}/.*app={url}/"]).WaitForExit();
            Assert.True(kiosk.WaitForExit(60000), output.ToString());

            string pages = $"file://{Repo}/src/Galdelin.Kiosk.App/wwwroot/Static/";
            Assert.Equal([pages + "initialize.html?gifDir=", url + "/", Player, pages + "deinitialize.html?gifDir="], Pages(browserLog));
            // The app and the player each fill one of the two monitors.
            string[] places = File.ReadAllLines(browserLog).Skip(1).Take(2).Select(line => line.Split(' ')[1]).Order().ToArray();
            Assert.Equal(["--window-position=0,0", "--window-position=1280,0"], places);
            Assert.Equal(0, kiosk.ExitCode);
            string log = Log(output);
            int hostStop = log.IndexOf("Штатний виклик зупинки хоста"); // the coordinator's stop
            Assert.True(hostStop >= 0 && hostStop < log.IndexOf("Electron: app.relaunch"), log);
            await Assert.ThrowsAsync<HttpRequestException>(() => new HttpClient().GetAsync(url + "/"));
            // The player's window closed with the app's.
            bool BrowserLeft()
            {
                using Process pgrep = Process.Start("pgrep", ["-f", $"user-data-dir={root}/"]);
                pgrep.WaitForExit();
                return pgrep.ExitCode == 0;
            }
            for (int i = 0; i < 50 && BrowserLeft(); i++)
                await Task.Delay(100);
            Assert.False(BrowserLeft());
        }
        finally
        {
            if (!kiosk.HasExited)
                kiosk.Kill(entireProcessTree: true);
        }
    }

    [Fact]
    public async Task Watchdog_s_restart_closes_the_window_through_the_dispatcher_and_the_coordinator_and_ends_the_program()
    {
        string root = TestPaths.NewRoot();
        string url = TestPaths.FreeUrl();
        string browserLog = Path.Combine(root, "browser.log");
        using Display display = new();
        using Process kiosk = StartKiosk(root, url, display.Name, browserLog, out StringBuilder output);
        try
        {
            await Until(() => Pages(browserLog).Contains(url + "/"), kiosk);

            // The watchdog (its stand-in, on the kiosk's pipe) asks for a restart after an update.
            var info = new ProcessStartInfo("dotnet", [WatchdogDll(), "kiosk", "Restart", "Update"]) { RedirectStandardOutput = true };
            info.Environment["TMPDIR"] = Path.Combine(root, "tmp");
            using Process watchdog = Process.Start(info);
            string answer = await watchdog.StandardOutput.ReadToEndAsync();
            Assert.True(kiosk.WaitForExit(60000), output.ToString());

            Assert.Contains("restart_ok", answer);
            Assert.Contains(Pages(browserLog), page => page.EndsWith("deinitialize.html?gifDir="));
            Assert.Equal(0, kiosk.ExitCode);
            string log = output.ToString();
            int closeUi = log.IndexOf("Ініціювання закриття UI"), hostStop = log.IndexOf("Штатний виклик зупинки хоста");
            Assert.True(closeUi >= 0 && closeUi < hostStop, log);
            // The watchdog starts the program again itself: no relaunch is asked of the shell.
            Assert.DoesNotContain("Electron:", log);
        }
        finally
        {
            if (!kiosk.HasExited)
                kiosk.Kill(entireProcessTree: true);
        }
    }

    private static string WatchdogDll() =>
        Directory.GetFiles(Path.Combine(Repo, "stubs", "Watchdog", "bin"), "Watchdog.dll", SearchOption.AllDirectories)
            .OrderByDescending(File.GetLastWriteTimeUtc).First();

    private static Process StartKiosk(string root, string url, string displayName, string browserLog, out StringBuilder output)
    {
        string browser = Path.Combine(root, "chromium.sh");
        File.WriteAllText(browser, $"#!/bin/sh\nfor a; do case \"$a\" in --app=*) app=${{a#--app=}};; --window-position=*) at=$a;; esac; done\necho \"$app $at\" >> {browserLog}\nexec chromium \"$@\"\n");
        File.SetUnixFileMode(browser, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);

        var info = new ProcessStartInfo("dotnet") { WorkingDirectory = Path.Combine(Repo, "src", "Galdelin.Kiosk.App"), RedirectStandardOutput = true, RedirectStandardError = true };
        info.ArgumentList.Add(StandInApp.Value);
        foreach (string arg in TestPaths.Args(root, url))
            info.ArgumentList.Add(arg);
        info.Environment.Remove("LD_PRELOAD");
        info.Environment["HOME"] = root;
        // A temporary folder of its own: the kiosk's pipe is a socket there, apart from the other tests' hosts.
        info.Environment["TMPDIR"] = Directory.CreateDirectory(Path.Combine(root, "tmp")).FullName;
        info.Environment["DISPLAY"] = displayName;
        info.Environment["PHOTINO_STANDIN_BROWSER"] = browser;
        info.Environment["PHOTINO_STANDIN_SCREEN"] = "1280x1024+0+0,1280x1024+1280+0";
        info.Environment["KIOSK_STANDIN_LOG"] = Path.Combine(root, "standins.log");

        var lines = new StringBuilder();
        output = lines;
        Process kiosk = Process.Start(info);
        kiosk.OutputDataReceived += (_, e) => { lock (lines) lines.AppendLine(e.Data); };
        kiosk.ErrorDataReceived += (_, e) => { lock (lines) lines.AppendLine(e.Data); };
        kiosk.BeginOutputReadLine();
        kiosk.BeginErrorReadLine();
        return kiosk;
    }

    private static string Log(StringBuilder output)
    {
        lock (output)
            return output.ToString();
    }

    private static string[] Pages(string browserLog) => File.Exists(browserLog) ? File.ReadAllLines(browserLog).Select(line => line.Split(' ')[0]).ToArray() : [];

    private static Task Until(Func<bool> condition, Process kiosk) => PaymentsStartTests.Until(() =>
    {
        Assert.False(kiosk.HasExited, "the kiosk ended early");
        return condition();
    }, "the page is shown", 120);

    /// <summary>
    /// The program as README's Start builds it on a clean checkout: the sources copied without any
    /// build's output (bin/, obj/), then built there with the stand-in.
    /// </summary>
    private static string BuildWithStandIn()
    {
        string checkout = Path.Combine(AppContext.BaseDirectory, "standin");
        if (Directory.Exists(checkout))
            Directory.Delete(checkout, recursive: true);
        CopySources(Repo, checkout);
        var info = new ProcessStartInfo("dotnet", ["build", Path.Combine(checkout, "src", "Galdelin.Kiosk.App", "Galdelin.Kiosk.App.csproj"),
            "-c", "Debug", "-v", "q", "-nologo", "-nodeReuse:false", "-p:PhotinoStandIn=true"]) { RedirectStandardOutput = true };
        info.Environment.Remove("LD_PRELOAD");
        foreach (string name in info.Environment.Keys.Where(k => k.StartsWith("MSBuild", StringComparison.OrdinalIgnoreCase)).ToList())
            info.Environment.Remove(name);
        using Process build = Process.Start(info);
        string log = build.StandardOutput.ReadToEnd();
        build.WaitForExit();
        Assert.True(build.ExitCode == 0, log);
        return Path.Combine(checkout, "src", "Galdelin.Kiosk.App", "bin", "Debug", "net10.0", "Galdelin.Kiosk.App.dll");
    }

    private static void CopySources(string from, string to)
    {
        Directory.CreateDirectory(to);
        foreach (string file in Directory.GetFiles(from).Where(f => Path.GetFileName(f) != ".git"))
            File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
        foreach (string dir in Directory.GetDirectories(from).Where(d => Path.GetFileName(d) is not ("bin" or "obj" or ".git")))
            CopySources(dir, Path.Combine(to, Path.GetFileName(dir)));
    }

    private static string FindRepo()
    {
        string dir = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(dir, "Galdelin.Kiosk.slnx")))
            dir = Path.GetDirectoryName(dir);
        return dir;
    }

    /// <summary>A virtual X display (Xvfb) on the first free number from 150, ended with the test.</summary>
    private sealed class Display : IDisposable
    {
        private readonly Process _xvfb;

        public Display()
        {
            int n = 150;
            while (File.Exists($"/tmp/.X{n}-lock") || File.Exists($"/tmp/.X11-unix/X{n}"))
                n++;
            Name = $":{n}";
            _xvfb = Process.Start("Xvfb", [Name, "-screen", "0", "2560x1024x24", "-nolisten", "tcp"]);
            for (int i = 0; i < 100 && !File.Exists($"/tmp/.X11-unix/X{n}"); i++)
                Thread.Sleep(100);
        }

        public string Name { get; }

        public void Dispose()
        {
            _xvfb.Kill();
            _xvfb.Dispose();
        }
    }
}
