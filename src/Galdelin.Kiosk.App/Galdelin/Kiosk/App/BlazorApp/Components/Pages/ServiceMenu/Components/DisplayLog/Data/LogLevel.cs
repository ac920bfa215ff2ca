/*
 * Log severities in ascending order, from Verbose at 0 to Fatal at 5.
 */
namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.ServiceMenu.Components.DisplayLog.Data
{
    public enum LogLevel
    {
        Verbose = 0,
        Debug,
        Information,
        Warning,
        Error,
        Fatal
    }
}
