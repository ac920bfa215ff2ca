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

    // Below the system's ephemeral range (32768 and up), so that no port the system hands out
    // (another listener's port 0, an outgoing connection) takes a port between its choice and the
    // host's start; each call of the process a port of its own.
    private static int _nextPort = Random.Shared.Next(20000, 26000);

    public static string FreeUrl()
    {
        while (true)
        {
            int port = Interlocked.Increment(ref _nextPort);
            var listener = new TcpListener(IPAddress.Loopback, port);
            try
            {
                listener.Start();
            }
            catch (SocketException)
            {
                continue;
            }
            listener.Stop();
            return $"http://localhost:{port}";
        }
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
