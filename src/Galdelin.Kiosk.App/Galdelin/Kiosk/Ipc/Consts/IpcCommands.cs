/*
 * Defines the command names carried in an IPC message's Command field; each constant's value is
 * its own identifier, so GetVersion is the string "GetVersion".
 */
namespace Galdelin.Kiosk.Ipc.Consts;

public static class IpcCommands
{
    public const string GetVersion = nameof(GetVersion);
    public const string Restart = nameof(Restart);
    public const string Shutdown = nameof(Shutdown);
    public const string GetStatus = nameof(GetStatus);
    public const string PauseWatchdog = nameof(PauseWatchdog);
    public const string RestartKiosk = nameof(RestartKiosk);
    public const string ReportError = nameof(ReportError);
    public const string Unknown = nameof(Unknown);

    /// <summary>
    /// Extension on any string that appends a suffix, e.g. "GetVersion".Response() gives
    /// "GetVersionResponse".
    /// </summary>
    public static string Response(this string command) => $"{command}Response";
}
