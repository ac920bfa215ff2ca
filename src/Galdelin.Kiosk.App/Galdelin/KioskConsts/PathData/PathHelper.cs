/*
 * Resolves where the kiosk keeps its files, starting from a root that is / on Linux and the system
 * drive root on Windows, and lets an IConfiguration override most locations by key. Each public
 * path is worked out on first read and cached in a static field, so SetConfiguration, or
 * CreateRequiredDirectories, which calls it, must run before any path is read, or the defaults
 * stay for the life of the process. CreateRequiredDirectories also passes the same configuration
 * to WatchdogPathHelper and then creates every folder. For file paths it creates the parent
 * folder. GetCurrentLogByPattern searches the resolved log folder for today's newest log.
 */
using Microsoft.Extensions.Configuration;
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace Galdelin.KioskConsts.PathData
{
    /// <summary>
    /// Helper class for dealing with filesystem paths of kiosk(KioskWeb) related files.
    /// Default path may be overriden via program configuration or via environment variable:
    /// KiosksConfig__KioskApplication__LogPath = /var/log/galdelin.kiosk/logs
    /// etc.
    /// </summary>
    public static class PathHelper
    {
        private const string KioskDirName = "galdelin.kiosk";
        /// <summary>
        /// Set only by SetConfiguration; while it is null, GetConfigPath returns every default.
        /// </summary>
        private static IConfiguration _configuration;
        /// <summary>
        /// Kiosk root, /opt/galdelin.kiosk/ on Linux and &lt;drive root&gt;galdelin.kiosk/ on
        /// Windows; SettingsPath and TempFolderPath are built from it and ignore configuration.
        /// </summary>
        private static string BaseKioskDir
        {
            get
            {
                if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    return Path.Combine(BaseDir, "opt/galdelin.kiosk/");
                }
                else
                {
                    return Path.Combine(BaseDir, "galdelin.kiosk/");
                }
            }
        }

        /// <summary>
        /// Each Linux/Windows pair differs only by the opt/ prefix; paths ending in a slash name
        /// folders, and those with an extension, such as kiosk.db and start.sh, name files, which
        /// is how EnsureDirectoryExists tells them apart.
        /// </summary>
        private static string LinuxLogPath => Path.Combine(BaseDir, "opt/galdelin.kiosk/logs/");
        private static string WindowsLogPath => Path.Combine(BaseDir, "galdelin.kiosk/logs/");

        private static string LinuxPosLogPath => Path.Combine(BaseDir, "opt/galdelin.kiosk/pos/");
        private static string WindowsPosLogPath => Path.Combine(BaseDir, "galdelin.kiosk/pos/");

        private static string LinuxDbPath => Path.Combine(BaseDir, "opt/galdelin.kiosk/kiosk.db");
        private static string WindowsDbPath => Path.Combine(BaseDir, "galdelin.kiosk/kiosk.db");

        private static string LinuxAppPath => Path.Combine(BaseDir, "opt/galdelin.kiosk/app/");
        private static string WindowsAppPath => Path.Combine(BaseDir, "galdelin.kiosk/app/");

        private static string LinuxStartScriptPath => Path.Combine(BaseDir, "opt/galdelin.kiosk/app/start.sh");
        private static string WindowsStartScriptPath => Path.Combine(BaseDir, "galdelin.kiosk/app/start.sh");

        private static string LinuxContentPath => Path.Combine(BaseDir, "opt/galdelin.kiosk/content/");
        private static string WindowsContentPath => Path.Combine(BaseDir, "galdelin.kiosk/content/");


        private static string LinuxLocalStoragePath => Path.Combine(BaseDir, "opt/galdelin.kiosk/LocalStorage/");
        private static string WindowsLocalStoragePath => Path.Combine(BaseDir, "galdelin.kiosk/LocalStorage/");

        private static string LinuxMediaPath => Path.Combine(BaseDir, "opt/galdelin.kiosk/Media/");
        private static string WindowsMediaPath => Path.Combine(BaseDir, "galdelin.kiosk\\Media\\");


        /// <summary>
        /// Each Default* property picks the Windows or Linux variant on every read; the public
        /// properties keep the first result in their cache.
        /// </summary>
        private static string DefaultLogPath => RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? WindowsLogPath : LinuxLogPath;
        private static string DefaultPosLogFolderPath => RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? WindowsPosLogPath : LinuxPosLogPath;

        private static string DefaultDbPath => RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? WindowsDbPath : LinuxDbPath;
        private static string DefaultAppPath => RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? WindowsAppPath : LinuxAppPath;
        private static string DefaultStartScriptPath => RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? WindowsStartScriptPath : LinuxStartScriptPath;
        private static string DefaultContentPath => RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? WindowsContentPath : LinuxContentPath;
        private static string DefaultLocalStoragePath => RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? WindowsLocalStoragePath : LinuxLocalStoragePath;
        private static string DefaultMediaPath => RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? WindowsMediaPath : LinuxMediaPath;


        /// <summary>
        /// For Linux: /
        /// for Windows: C:/
        /// </summary>
        public static string BaseDir
        {
            // Path.GetPathRoot gives / for the fixed Linux path and the drive root of the system
            // directory on Windows, e.g. C:\ for C:\Windows\system32, so Combine with
            // galdelin.kiosk/ gives C:\galdelin.kiosk/.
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
        /// A non-empty KioskApplication:LogPath value wins, otherwise the platform default is used;
        /// once cached it is never worked out again, even if SetConfiguration is called later.
        /// </summary>
        public static string LogPath => _logLogPath ?? (_logLogPath = GetConfigPath("KioskApplication:LogPath", DefaultLogPath));

        /// <summary>
        ///  /opt/galdelin.watchdog/logs/
        /// </summary>
        public static string WatchdogLogPath => WatchdogPathHelper.LogPath;

        private static string _posLogFolderPath;
        public static string PosLogFolderPath => _posLogFolderPath ?? (_posLogFolderPath = GetConfigPath("KioskApplication:PosLogPath", DefaultPosLogFolderPath));

        private static string _dbPath;
        /// <summary>
        /// Database:DbPath names the database file itself, so CreateRequiredDirectories creates
        /// only its folder.
        /// </summary>
        public static string DbPath => _dbPath ?? (_dbPath = GetConfigPath("Database:DbPath", DefaultDbPath));
        
        private static string _appPath;
        public static string AppPath => _appPath ?? (_appPath = GetConfigPath("KioskApplication:AppPath", DefaultAppPath));
        
        private static string _startScriptPath;
        public static string StartScriptPath => _startScriptPath ?? (_startScriptPath = GetConfigPath("KioskApplication:StartScriptPath", DefaultStartScriptPath));
        
        private static string _contentPath;
        /// <summary>
        /// MultimediaPath is built from this value, so overriding KioskApplication:ContentPath also
        /// moves the Multimedia folder.
        /// </summary>
        public static string ContentPath => _contentPath ?? (_contentPath = GetConfigPath("KioskApplication:ContentPath", DefaultContentPath));

        private static string _multimediaPath;
        public static string MultimediaPath => _multimediaPath ?? (_multimediaPath = Path.Combine(ContentPath, "Multimedia"));

        private static string _settingsPath;
        /// <summary>
        /// Not configurable; on Linux it is always /opt/galdelin.kiosk/Config/, and KioskPidPath
        /// lives here.
        /// </summary>
        public static string SettingsPath => _settingsPath ?? (_settingsPath = Path.Combine(BaseKioskDir, "Config/"));

        private static string _tmpPath;
        public static string TempFolderPath => _tmpPath ?? (_tmpPath = Path.Combine(BaseKioskDir, "Tmp/"));

        private static string _localStoragePath;
        /// <summary>
        /// Uses only the platform default; no configuration key is read.
        /// </summary>
        public static string LocalStoragePath => _localStoragePath ?? (_localStoragePath = DefaultLocalStoragePath);
        
        private static string _mediaPath;
        public static string MediaPath => _mediaPath ?? (_mediaPath = GetConfigPath("KioskApplication:MediaPath", DefaultMediaPath));

        public static string KioskRootFolder => BaseKioskDir;

        /// <summary>
        /// Worked out on every read but stable, because SettingsPath is cached, e.g.
        /// /opt/galdelin.kiosk/Config/kiosk.pid on Linux.
        /// </summary>
        public static string KioskPidPath => Path.Combine(SettingsPath, "kiosk.pid");
        /// <summary>
        /// Comes from WatchdogPathHelper's own configuration, which SetConfiguration here leaves
        /// unchanged.
        /// </summary>
        public static string WatchdogPidPath => WatchdogPathHelper.WatchdogPidPath;

        /// <summary>
        /// Returns the full name of today's most recently written kiosk log, or null when the
        /// folder is missing, nothing matches or the file system throws.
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

                // Uses the local date; for kioskId 7 the mask becomes app-7-<today as
                // yyyyMMdd>*.log, a null id gives app-*-…, and the trailing * admits any text
                // between the date and .log.
                string date = DateTime.Now.ToString("yyyyMMdd");

                string filePattern = $"app-{pattern}-{date}*.log";

                var dirInfo = new DirectoryInfo(logDir);

                // When several files match, such as logs of two kiosks, the newest LastWriteTime
                // wins; no match leaves file null.
                var file = dirInfo
                    .GetFiles(filePattern)
                    .OrderByDescending(f => f.LastWriteTime)
                    .FirstOrDefault();

                return file?.FullName;
            }
            catch
            {
                // Any exception, such as denied access, is reported as no log.
                return null;
            }
        }
        /// <summary>
        /// Creates required directories in filesystem. It's task of install script.
        /// </summary>
        public static void CreateRequiredDirectories(IConfiguration configuration)
        {
            // Must come before the first path read below, because each property caches its value
            // on first access.
            SetConfiguration(configuration);
            // The watchdog helper gets the same configuration, so WatchdogLogPath and
            // WatchdogPidPath follow overrides too.
            WatchdogPathHelper.SetConfiguration(configuration);
            EnsureDirectoryExists(LogPath);
            EnsureDirectoryExists(PosLogFolderPath);
            // DbPath and StartScriptPath are file paths; EnsureDirectoryExists reduces them to
            // their folder.
            EnsureDirectoryExists(DbPath);
            EnsureDirectoryExists(AppPath);
            EnsureDirectoryExists(StartScriptPath);
            EnsureDirectoryExists(ContentPath);
            EnsureDirectoryExists(MultimediaPath);
            EnsureDirectoryExists(SettingsPath);
            EnsureDirectoryExists(TempFolderPath);
            EnsureDirectoryExists(LocalStoragePath);
            EnsureDirectoryExists(MediaPath);
        }

        public static void SetConfiguration(IConfiguration configuration)
        {
            _configuration = configuration;
        }

        /// <summary>
        /// Any path whose last segment has an extension counts as a file and only its parent is
        /// created, so a name such as /var/opt/galdelin.kiosk with no trailing slash also counts as
        /// a file; CreateDirectory builds missing ancestors, and a line is printed only when
        /// something was created.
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
            // A null configuration, a missing key and an empty value all fall back to the default;
            // keys use the colon section separator, as in KioskApplication:LogPath.
            if (_configuration == null) return defaultVal;
            var fromConfig = _configuration[name];
            if (!String.IsNullOrEmpty(fromConfig)) return fromConfig;
            return defaultVal;
        }
    }
}
