/*
 * Resolves the watchdog service's file locations under /opt/galdelin.watchdog/ on Linux or the
 * system drive root on Windows, with the log, app and start-script paths overridable through
 * Watchdog:* configuration keys. Every public path is worked out on first read and cached
 * statically, so the configuration must be set before any read. CreateRequiredDirectories stores
 * the configuration here and in PathHelper, then creates the watchdog folders.
 * GetCurrentLogByPattern finds today's newest log in the watchdog log folder. PathHelper exposes
 * LogPath and WatchdogPidPath from this class.
 */
using Microsoft.Extensions.Configuration;
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace Galdelin.KioskConsts.PathData
{
    /// <summary>
    /// Helper class for dealing with filesystem paths of watchdog(WatchdogWeb) related files.
    /// Default path may be overriden via program configuration or via environment variable:
    /// Watchdog__LogPath = /opt/galdelin.watchdog/logs/
    /// etc.
    /// </summary>
    public static class WatchdogPathHelper
    {
        private const string WatchdogDirName = "galdelin.watchdog";
        /// <summary>
        /// Separate from PathHelper's field; SetConfiguration on one class leaves the other
        /// unchanged.
        /// </summary>
        private static IConfiguration _configuration;
        /// <summary>
        /// SettingsPath and TempFolderPath are built from this root and take no configuration.
        /// </summary>
        private static string BaseWatchdogDir
        {
            get
            {
                if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    return Path.Combine(BaseDir, "opt/galdelin.watchdog/");
                }
                else
                {
                    return Path.Combine(BaseDir, "galdelin.watchdog/");
                }
            }
        }

        /// <summary>
        /// Linux variants add the opt/ prefix; paths ending in a slash name folders, and those with
        /// an extension name files.
        /// </summary>
        private static string LinuxLogPath => Path.Combine(BaseDir, "opt/galdelin.watchdog/logs/");
        private static string WindowsLogPath => Path.Combine(BaseDir, "galdelin.watchdog/logs/");

        private static string LinuxDbPath => Path.Combine(BaseDir, "opt/galdelin.watchdog/kiosk.db");
        private static string WindowsDbPath => Path.Combine(BaseDir, "galdelin.watchdog/kiosk.db");

        private static string LinuxAppPath => Path.Combine(BaseDir, "opt/galdelin.watchdog/app/");
        private static string WindowsAppPath => Path.Combine(BaseDir, "galdelin.watchdog/app/");

        private static string LinuxStartScriptPath => Path.Combine(BaseDir, "opt/galdelin.watchdog/app/start.sh");
        private static string WindowsStartScriptPath => Path.Combine(BaseDir, "galdelin.watchdog/app/start.sh");

        private static string LinuxContentPath => Path.Combine(BaseDir, "opt/galdelin.watchdog/content/");
        private static string WindowsContentPath => Path.Combine(BaseDir, "galdelin.watchdog/content/");


        private static string LinuxLocalStoragePath => Path.Combine(BaseDir, "opt/galdelin.watchdog/LocalStorage/");
        private static string WindowsLocalStoragePath => Path.Combine(BaseDir, "galdelin.watchdog/LocalStorage/");


        /// <summary>
        /// Chosen on every read; the cached public properties keep the first result.
        /// </summary>
        private static string DefaultLogPath => RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? WindowsLogPath : LinuxLogPath;

        private static string DefaultAppPath => RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? WindowsAppPath : LinuxAppPath;
        private static string DefaultStartScriptPath => RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? WindowsStartScriptPath : LinuxStartScriptPath;
        private static string DefaultLocalStoragePath => RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? WindowsLocalStoragePath : LinuxLocalStoragePath;


        /// <summary>
        /// For Linux: /
        /// for Windows: C:/
        /// </summary>
        public static string BaseDir
        {
            // / on Linux, and on Windows the root of the drive that holds the system directory.
            get
            {
                if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    return Path.GetPathRoot("/usr/lib");
                }
                else
                {
                    return Path.GetPathRoot(Environment.SystemDirectory);
                }
            }
        }

        private static string _logLogPath;
        /// <summary>
        /// A non-empty Watchdog:LogPath overrides the default; PathHelper.WatchdogLogPath returns
        /// this cached value.
        /// </summary>
        public static string LogPath => _logLogPath ?? (_logLogPath = GetConfigPath("Watchdog:LogPath", DefaultLogPath));

        private static string _appPath;
        public static string AppPath => _appPath ?? (_appPath = GetConfigPath("Watchdog:AppPath", DefaultAppPath));

        private static string _startScriptPath;
        /// <summary>
        /// Names a file, so EnsureDirectoryExists creates only the app folder that holds it.
        /// </summary>
        public static string StartScriptPath => _startScriptPath ?? (_startScriptPath = GetConfigPath("Watchdog:StartScriptPath", DefaultStartScriptPath));

        private static string _settingsPath;
        /// <summary>
        /// Always &lt;root&gt;/Config/, e.g. /opt/galdelin.watchdog/Config/; the watchdog pid file
        /// goes here.
        /// </summary>
        public static string SettingsPath => _settingsPath ?? (_settingsPath = Path.Combine(BaseWatchdogDir, "Config/"));

        private static string _tmpPath;
        public static string TempFolderPath => _tmpPath ?? (_tmpPath = Path.Combine(BaseWatchdogDir, "Tmp/"));

        private static string _localStoragePath;
        /// <summary>
        /// Default only; no configuration key is read.
        /// </summary>
        public static string LocalStoragePath => _localStoragePath ?? (_localStoragePath = DefaultLocalStoragePath);


        public static string WatchdogRootFolder => BaseWatchdogDir;

        /// <summary>
        /// Read through PathHelper.WatchdogPidPath; on Linux it is
        /// /opt/galdelin.watchdog/Config/watchdog.pid.
        /// </summary>
        public static string WatchdogPidPath => Path.Combine(SettingsPath, "watchdog.pid");

        /// <summary>
        /// Same search as PathHelper.GetCurrentLogByPattern but in the watchdog log folder: today's
        /// app-&lt;id or *&gt;-&lt;yyyyMMdd&gt;*.log with the newest write time, or null when the
        /// folder is missing, nothing matches or an exception occurs.
        /// </summary>
        public static string GetCurrentLogByPattern(int? kioskId = null)
        {
            try
            {
                string logDir = LogPath;
                if (!Directory.Exists(logDir))
                    return null;

                string pattern = kioskId.HasValue
                    ? kioskId.Value.ToString()
                    : "*";

                // Local date, so the set of files matched changes at local midnight.
                string date = DateTime.Now.ToString("yyyyMMdd");

                string filePattern = $"app-{pattern}-{date}*.log";

                var dirInfo = new DirectoryInfo(logDir);

                // When several files match, the newest write time wins.
                var file = dirInfo
                    .GetFiles(filePattern)
                    .OrderByDescending(f => f.LastWriteTime)
                    .FirstOrDefault();

                return file?.FullName;
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Creates required directories in filesystem. It's task of install script.
        /// </summary>
        public static void CreateRequiredDirectories(IConfiguration configuration)
        {
            // Both helpers get the configuration before any path is read, since the first read
            // caches each value.
            SetConfiguration(configuration);
            PathHelper.SetConfiguration(configuration);
            EnsureDirectoryExists(LogPath);
            EnsureDirectoryExists(AppPath);
            EnsureDirectoryExists(StartScriptPath);
            EnsureDirectoryExists(SettingsPath);
            EnsureDirectoryExists(TempFolderPath);
        }

        public static void SetConfiguration(IConfiguration configuration)
        {
            _configuration = configuration;
        }

        /// <summary>
        /// A path whose last segment has an extension is reduced to its parent, so for
        /// /opt/galdelin.watchdog/app/start.sh only the app folder is created; missing ancestors
        /// are created as well, and a line is printed for each creation.
        /// </summary>
        public static void EnsureDirectoryExists(string path)
        {
            if (Path.HasExtension(path))
            {
                path = Path.GetDirectoryName(path);
            };
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
                Console.WriteLine("Directory created: " + path);
            }
        }

        private static string GetConfigPath(string name, string defaultVal)
        {
            // A null configuration, a missing key and an empty value all give the default.
            if (_configuration == null) return defaultVal;
            var fromConfig = _configuration[name];
            if (!String.IsNullOrEmpty(fromConfig)) return fromConfig;
            return defaultVal;
        }
    }
}
