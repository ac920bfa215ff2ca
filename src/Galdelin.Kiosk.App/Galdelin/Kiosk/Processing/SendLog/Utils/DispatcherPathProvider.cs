/*
 * Resolves the kiosk's folders, log file lists and settings file from the paths in PathHelper.
 * Each folder property passes its path through CheckDirectory. In the default CreateNotExisting
 * mode that creates a missing folder, so merely reading a property can touch the disk, while Mode
 * None returns paths unchanged. Temp subfolders are built under TmpFolder, whose own check runs
 * first.
 */
using System.IO;
using System.Linq;
using System.Collections.Generic;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using static Galdelin.KioskConsts.PathData.PathHelper;

namespace Galdelin.Kiosk.Processing.SendLog.Utils;
public static class DispatcherPathProvider
{
    static DispatcherPathProvider()
    {
        Mode = DispatcherPathProviderMode.CreateNotExisting;
    }

    public static string CheckDirectory(string path)
    {
        switch (Mode)
        {
            case DispatcherPathProviderMode.CreateNotExisting:
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                break;
            default:
                break;
        }
        return path;
    }

    public static DispatcherPathProviderMode Mode { get; set; }

    public static string RootFolder => CheckDirectory(KioskRootFolder);

    public static string LogFolder => CheckDirectory(LogPath);

    public static string LogWatchDogFolder => CheckDirectory(WatchdogLogPath);

    public static string PosLogFolder => CheckDirectory(PosLogFolderPath);

    /// <summary>
    /// NormalizePath runs after the directory check, so the folder is created at the path exactly
    /// as PathHelper gives it.
    /// </summary>
    public static string TmpFolder => CheckDirectory(TempFolderPath).NormalizePath();

    public static string LogPacksFolder => CheckDirectory(Path.Combine(TmpFolder, "LogPacks")).NormalizePath();

    public static string QueryResultFolder => CheckDirectory(Path.Combine(TmpFolder, "QueryResultFolder")).NormalizePath();

    public static string FilmFolder => CheckDirectory(Path.Combine(TmpFolder, "Films")).NormalizePath();

    public static string MediaFolder => CheckDirectory(MediaPath).NormalizePath();

    public static IEnumerable<string> DispatcherLogFiles
    {
        get
        {
            // In CreateNotExisting mode LogFolder has just created the folder, so this branch
            // returns an empty list only in None mode.
            if (!Directory.Exists(LogFolder))
                return new string[] { };
            return Directory.GetFiles(LogFolder, "app-*-*.log");
        }
    }

    public static IEnumerable<string> WatchDogLogFiles
    {
        get
        {
            if (!Directory.Exists(LogWatchDogFolder))
                return new string[] { };
            return Directory.GetFiles(LogWatchDogFolder, "app-watchdog*-*.log");
        }
    }

    public static IEnumerable<string> PosLogFiles
    {
        get
        {
            if (!Directory.Exists(PosLogFolder))
                return Enumerable.Empty<string>();
            // Union removes names matched by both patterns; "*.log*" also matches rotated names
            // that carry text after .log.
            return Directory.GetFiles(PosLogFolder, "*.log*").Union(Directory.GetFiles(PosLogFolder, "*.txt"));
        }
    }

    public static string ConfigFile
    {
        get
        {
            // Only folders are checked, not the file itself, and SettingsPath never goes through
            // CheckDirectory, so a missing settings folder always gives null.
            if (!Directory.Exists(RootFolder))
                return null;
            string settingsFolder = SettingsPath;
            if (!Directory.Exists(settingsFolder))
                return null;
            return Path.Combine(settingsFolder, "garvifen.config");
        }
    }
}

public enum DispatcherPathProviderMode
{
    None = 0,
    CreateNotExisting = 1
}
