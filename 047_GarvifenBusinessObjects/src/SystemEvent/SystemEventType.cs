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
        Reboot
    }
}
