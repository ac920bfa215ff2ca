/*
 * Kinds of system event, numbered from zero with Shutdown as the default.
 */
namespace Garvifen.BusinessObjects.SystemEvent
{
    public enum SystemEventType
    {
        Shutdown,
        Suspend,
        Hibernate,
        LowMemory,
        ScreenTurnOff,
        RebootOnNoClick,
        Reboot,

        // Other names the callers use for the members above.
        ShutDown = Shutdown,
        Sleep = Suspend,
        ScreenOff = ScreenTurnOff,
        RebootWithoutClick = RebootOnNoClick,
        DailyReboot = Reboot
    }
}
