/*
 * Produces operating-system log text for a time window as code-page-1251 bytes: on Windows it
 * reads the named event log, and on Linux it runs journalctl through bash.
 */
using System;
using System.Linq;
using System.Diagnostics;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Serilog;
using Galdelin.Kiosk.Utilities.Common;

namespace Galdelin.Kiosk.Processing.SendLog;

/// <summary>
/// Provides system logs from Application or System Windows event log
/// </summary>
public static class WindowsSystemLogProvider
{
    public static byte[] CreateEventLog(string logName, DateTime dateFrom, DateTime dateTo)
    {
        using var log = new EventLog(logName);
        // Every entry of the log is enumerated and filtered in memory, and each becomes one
        // semicolon-separated line of time, source, type, instance id, category, user and message,
        // with no escaping of semicolons inside fields.
        var logsList = log.Entries.Cast<EventLogEntry>().Where(x => x.TimeGenerated >= dateFrom && x.TimeGenerated <= dateTo).Select(x => $"{x.TimeGenerated};{x.Source};{x.EntryType};{x.InstanceId};{x.Category};{x.UserName};{x.Message}").ToList();
        var logFile = new StringBuilder();
        foreach (string log_entry in logsList)
        {
            // Entries whose text already ends in CRLF get no second line break.
            if (log_entry.EndsWith("\r\n"))
                logFile.Append(log_entry);
            else
                logFile.AppendLine(log_entry);
        }
        return Encoding.GetEncoding(1251).GetBytes(logFile.ToString());
    }
}

/// <summary>
/// Provides system logs from journal storage
/// </summary>
public static class LinuxSystemLogProvider
{
    static Serilog.ILogger Logger = Log.ForContext(typeof(LinuxSystemLogProvider));

    /// <summary>
    /// Call journalctl to get logs
    /// </summary>
    /// <param name="from">Datetime from</param>
    /// <param name="to">Datetime to</param>
    /// <param name="token">Cancellation token to interrupt execution</param>
    /// <returns>Returns requested system logs. In case of error returns the error output.</returns>
    public static async Task<byte[]> GetLogsAsync(DateTime from, DateTime to, CancellationToken token = default(CancellationToken))
    {
        string timeFrom = from.ToString("yyyy-MM-dd HH:mm:ss");
        string timeTo = to.ToString("yyyy-MM-dd HH:mm:ss");

        // The bounds are quoted because each contains a space; journalctl reads them as local
        // time. An open end (MinValue, MaxValue) is left out: journalctl refuses years 1 and 9999.
        string cmdLine = $"journalctl{(from == DateTime.MinValue ? "" : $" --since \"{timeFrom}\"")}{(to == DateTime.MaxValue ? "" : $" --until \"{timeTo}\"")} --output short";
        var (output, error) = await BashHelper.BashGetAllOutputAsync(cmdLine, token);

        // Any standard-error output, even alongside normal output, makes the method return the
        // error text instead of the log.
        if (!string.IsNullOrEmpty(error))
        {
            Logger.Error(error);
            return Encoding.GetEncoding(1251).GetBytes(error);
        }

        return Encoding.GetEncoding(1251).GetBytes(output);
    }
}
