/*
 * Holds one parsed log entry and builds it from a single header line. Lines that do not match the
 * pattern return null, which the reader treats as continuation text for the previous entry.
 */
namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.ServiceMenu.Components.DisplayLog.Data;

using System.Text.RegularExpressions;

public class LogEntry
{
    public DateTime Timestamp { get; set; }
    public string ThreadId { get; set; }
    public LogLevel Level { get; set; }
    public string SourceContext { get; set; } = string.Empty;
    public string Message { get; set; } = string.Empty;
    public string? Exception { get; set; } = null;
}

public static class LogEntryHelper
{
    /// <summary>
    /// A header needs a yyyy-MM-dd HH:mm:ss.fff timestamp, a numeric thread id in brackets, a
    /// three-capital level code, a bracketed source containing no ], and then the message. For
    /// example, timestamp [7] INF [Worker] Started gives ThreadId 7, Level Information, Source
    /// Worker and Message Started.
    /// </summary>
    private static readonly Regex LogRegex = new(
            @"^(?<timestamp>\d{4}-\d{2}-\d{2} \d{2}:\d{2}:\d{2}\.\d{3})\s+\[(?<threadId>\d+)\]\s+(?<level>[A-Z]{3})\s+\[(?<source>[^\]]*)\]\s+(?<message>.*)$",
            RegexOptions.Compiled | RegexOptions.Singleline);

    public static LogEntry? GetLogEntry(this string line)
    {
        var match = LogRegex.Match(line);
        if (!match.Success) return null;
        return new LogEntry
        {
            Timestamp = DateTime.ParseExact(match.Groups["timestamp"].Value,
                    "yyyy-MM-dd HH:mm:ss.fff",
                    null),
            ThreadId = match.Groups["threadId"].Value,
            Level = match.Groups["level"].Value.GetLogLevel(),
            SourceContext = match.Groups["source"].Value,
            Message = match.Groups["message"].Value.Trim(),
            Exception = match.Groups["exception"].Success
                ? match.Groups["exception"].Value.Trim()
                : null
        };
    }
}
