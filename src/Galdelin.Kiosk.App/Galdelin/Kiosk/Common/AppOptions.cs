/*
 * Where an application lives on the kiosk: the folder that holds one sub-folder per version, the
 * start script whose "cd" line names the running version, and (for the kiosk) the content folder
 * of downloaded images. Bound from the "KioskApplication" section, the same keys PathHelper reads.
 */
namespace Galdelin.Kiosk.Common
{
    public class AppOptions
    {
        public const string SectionName = "KioskApplication";

        public string AppPath { get; set; }
        public string StartScriptPath { get; set; }
        public string ContentPath { get; set; }

        /// <summary>
        /// Base address the content downloader fetches content paths from.
        /// </summary>
        public string ContentUrl { get; set; }
    }
}

namespace Galdelin.Kiosk.Common.Options
{
    /// <summary>The kiosk application itself ("KioskApplication" section).</summary>
    public class KioskAppOptions : AppOptions
    {
    }

    /// <summary>The watchdog program beside the kiosk ("WatchdogApplication" section).</summary>
    public class WatchdogOptions : AppOptions
    {
        public new const string SectionName = "WatchdogApplication";
    }

    /// <summary>
    /// Update server folders of the two programs ("AppUpdateOptions" section): each holds
    /// StableVersion.txt and one folder per version with its manifest, runtimeconfig and files.
    /// </summary>
    public class AppUpdateOptions
    {
        public const string SectionName = "AppUpdateOptions";

        public string KioskAppUpdateUrl { get; set; }
        public string WatchdogAppUpdateUrl { get; set; }
    }
}

namespace Galdelin.Kiosk.Common.RuntimeData
{
    /// <summary>
    /// An application's *.runtimeconfig.json: the shared frameworks (name and version) it runs on.
    /// Member names follow the file's JSON keys.
    /// </summary>
    public class RuntimeConfig
    {
        public RuntimeOptions runtimeOptions { get; set; }
    }

    public class RuntimeOptions
    {
        public string tfm { get; set; }
        public List<RuntimeFramework> frameworks { get; set; } = [];
    }

    public class RuntimeFramework
    {
        public string name { get; set; }
        public string version { get; set; }
    }
}
