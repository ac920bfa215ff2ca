/*
 * A timeout that runs beside the page and popup timers; the UI stops it once a page has loaded, so
 * that only the page's own timer is left running.
 */
namespace Galdelin.Kiosk.Controls;

public interface ITimeoutContext
{
    void Stop();
}
