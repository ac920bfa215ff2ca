/*
 * Holds a systemd service file name and a timer file name, both empty by default.
 */
namespace Galdelin.Kiosk.Modules.StartTasks.AsyncAfterStartTasks;

public class SystemdServiceData
{
    public string ServiceFileName { get; set; } = string.Empty;

    public string TimerFileName { get; set; } = string.Empty;
}
