using System.Net;
using System.Net.Sockets;
using Galdelin.Kiosk.Modules.SettingsConfig;

// The program keeps process-wide state (DependencyManager's provider, PathHelper's paths, the
// kiosk's certificate in the user's store, which keys kiosk.db, the pipes' names), so two
// started programs in one test process would read each other's: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Galdelin.Kiosk.Tests;

/// <summary>Folders and a free port of the test's own, passed to the program as configuration.</summary>
public static class TestPaths
{
    // The kiosk's paths are worked out once per process, on their first read: whichever test reads
    // one first, the process's paths are a test root of their own, never the machine's /opt.
    [System.Runtime.CompilerServices.ModuleInitializer]
    internal static void UseOwnRootForTheProcess() =>
        Galdelin.KioskConsts.PathData.PathHelper.SetConfiguration(
            new Microsoft.Extensions.Configuration.ConfigurationBuilder().AddCommandLine(Args(NewRoot(), FreeUrl())).Build());

    public static string NewRoot()
    {
        string root = Path.Combine(Path.GetTempPath(), "kiosk-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(root);
        return root;
    }

    public static string FreeUrl()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return $"http://localhost:{port}";
    }

    /// <summary>
    /// The program's configuration for a started host. The host runs as a kiosk set up to work
    /// without a cash validator (the null validator), so that the payments receiver's start does
    /// not search every validator type on the serial ports; a test of the validator turns it off
    /// (ValidatorSettings.AllowWorkWithOutValidator) before the start.
    /// </summary>
    public static string[] Args(string root, string url)
    {
        SettingsManagerContainer.SettingsManager.Settings.ValidatorSettings.AllowWorkWithOutValidator = true;
        return
        [
            $"--Kestrel:Url={url}",
            $"--KioskApplication:LogPath={root}/logs/",
            $"--KioskApplication:PosLogPath={root}/pos/",
            $"--KioskApplication:AppPath={root}/app/",
            $"--KioskApplication:StartScriptPath={root}/app/start.sh",
            $"--KioskApplication:ContentPath={root}/content/",
            $"--KioskApplication:MediaPath={root}/Media/",
            $"--Database:DbPath={root}/kiosk.db",
        ];
    }
}
