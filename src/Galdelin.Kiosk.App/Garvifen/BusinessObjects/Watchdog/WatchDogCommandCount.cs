/*
 * Carries a single command count as a settable integer, zero when newly constructed.
 */
namespace Garvifen.BusinessObjects.Watchdog
{
    public class WatchDogCommandCount
    {
        public int Count { get; set; }

        public WatchDogCommandCount()
        {

        }
    }
}
