/*
 * A watchdog log entry: EventLog under its own contract name, WatchdogEventLog, adding no members.
 */
using Garvifen.BusinessObjects.Event;
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects.WatchDog
{
    [DataContract(Name = "WatchdogEventLog", Namespace = "")]
    public class WatchdogEventLog : EventLog
    {
        public WatchdogEventLog() : base()
        {
        }
    }
}
