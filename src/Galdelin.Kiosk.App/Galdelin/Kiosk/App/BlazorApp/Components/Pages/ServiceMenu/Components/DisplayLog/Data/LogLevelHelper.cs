/*
 * Maps the three-letter level codes in log headers to LogLevel; any unrecognized code falls back
 * to Information instead of failing.
 */
namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.ServiceMenu.Components.DisplayLog.Data;

public static class LogLevelHelper
{
    public static LogLevel GetLogLevel(this string logLevel)
    {
        return logLevel switch
        {
            "VRB" => LogLevel.Verbose,
            "DBG" => LogLevel.Debug,
            "INF" => LogLevel.Information,
            "WRN" => LogLevel.Warning,
            "ERR" => LogLevel.Error,
            "FTL" => LogLevel.Fatal,
            _ => LogLevel.Information
        };
    }
}
