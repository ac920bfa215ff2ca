/*
 * Gathers log material as byte arrays for sending. Operating-system logs come through the
 * platform-specific providers, and application, POS and watchdog log files are filtered by last
 * write time. The settings file and arbitrary text are returned as bytes too. Windows or Linux is
 * chosen at run time, and on any other platform the system-log methods return an empty array. Text
 * built here is encoded in code page 1251, which on .NET is available only once
 * CodePagesEncodingProvider is registered.
 */
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Galdelin.Kiosk.Utilities.Common;
using Galdelin.Kiosk.Processing.SendLog.Utils;

namespace Galdelin.Kiosk.Processing.SendLog;
#nullable disable
public static class LogsFactory
{
    static Serilog.ILogger Logger = Log.ForContext(typeof(LogsFactory));

    public static Task<byte[]> CreateSystemEventLog(DateTime dateFrom, DateTime dateTo, CancellationToken token = default(CancellationToken))
    {
        return CreateEventLogAsync("System", dateFrom, dateTo, token);
    }

    public static Task<byte[]> CreateAppEventLog(DateTime dateFrom, DateTime dateTo, CancellationToken token = default(CancellationToken))
    {
        return CreateEventLogAsync("Application", dateFrom, dateTo, token);
    }

    public static async Task<byte[]> CreateFullEventLogAsync(string logName, CancellationToken token = default(CancellationToken))
    {
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            // MinValue and MaxValue bounds let every entry of the named log through.
            return WindowsSystemLogProvider.CreateEventLog(logName, DateTime.MinValue, DateTime.MaxValue);
        }

        if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
        {
            var (output, error) = await BashHelper.BashGetAllOutputAsync("journalctl --output short", token);

            // Standard output and error are joined into one text, so the error output travels with
            // the log as well as going to Serilog.
            string logRes = string.Join(Environment.NewLine, output, error);

            if (!string.IsNullOrEmpty(error))
                Logger.Error(error);

            return Encoding.GetEncoding(1251).GetBytes(logRes);
        }

        return Array.Empty<byte>();
    }

    public static Dictionary<string, byte[]> CreateLogs(DateTime dateFrom, DateTime dateTo)
    {
        var result = new Dictionary<string, byte[]>();
        // Union drops paths present in both sets; files are matched by UTC last write time, and
        // DateTime comparison ignores Kind, so callers need UTC bounds.
        foreach (string file in DispatcherPathProvider.DispatcherLogFiles.Union(DispatcherPathProvider.PosLogFiles))
        {
            DateTime fileDate = File.GetLastWriteTimeUtc(file);
            if (fileDate >= dateFrom && fileDate <= dateTo)
            {
                // FileShare.ReadWrite allows opening a file that a logger still holds open for
                // writing.
                using (var fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    var mas = new byte[fs.Length];
                    fs.Read(mas, 0, (int)fs.Length);
                    // Keys are bare file names, so two files with the same name in different
                    // folders make Add throw.
                    result.Add(Path.GetFileName(file), mas);
                }
            }
        }
        return result;
    }

    public static Dictionary<string, byte[]> CreateWatcDogLogs(DateTime dateFrom, DateTime dateTo)
    {
        var result = new Dictionary<string, byte[]>();
        foreach (string file in DispatcherPathProvider.WatchDogLogFiles)
        {
            DateTime fileDate = File.GetLastWriteTimeUtc(file);
            if (fileDate >= dateFrom && fileDate <= dateTo)
            {
                using (var fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    var mas = new byte[fs.Length];
                    fs.Read(mas, 0, (int)fs.Length);
                    result.Add(Path.GetFileName(file) ?? "", mas);
                }
            }
        }
        return result;
    }

    public static byte[] CreateConfig()
    {
        // ConfigFile is null when the root or settings folder is missing, and FileStream then
        // throws.
        using (var fs = new FileStream(DispatcherPathProvider.ConfigFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
        {
            var mas = new byte[fs.Length];
            fs.Read(mas, 0, (int)fs.Length);
            return mas;
        }
    }

    public static KeyValuePair<string, byte[]> CreateLogFromString(string fileName, string log)
    {
        return new KeyValuePair<string, byte[]>(fileName, Encoding.GetEncoding(1251).GetBytes(log));
    }

    private static async Task<byte[]> CreateEventLogAsync(string logName, DateTime dateFrom, DateTime dateTo, CancellationToken token = default(CancellationToken))
    {
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            return WindowsSystemLogProvider.CreateEventLog(logName, dateFrom, dateTo);
        }

        if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
        {
            return await LinuxSystemLogProvider.GetLogsAsync(dateFrom, dateTo, token);
        }

        // Same fallback as CreateFullEventLogAsync for platforms other than Windows and Linux.
        return new byte[0];
    }
}
