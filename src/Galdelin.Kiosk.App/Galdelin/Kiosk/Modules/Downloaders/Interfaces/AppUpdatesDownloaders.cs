/*
 * The updates downloaders of the kiosk application and of its watchdog.
 */
namespace Galdelin.Kiosk.Modules.Downloaders.Interfaces
{
    public interface IKioskAppUpdatesDownloader : Galdelin.Kiosk.Modules.Downloaders.Interfaces.IUpdatesDownloader
    {
    }

    public interface IWatchdogAppUpdatesDownloader : Galdelin.Kiosk.Modules.Downloaders.Interfaces.IUpdatesDownloader
    {
    }
}
