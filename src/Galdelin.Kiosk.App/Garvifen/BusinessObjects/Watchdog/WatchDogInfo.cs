/*
 * Describes a watchdog version string and its last update time for DataContractSerializer; the
 * public fields carry the data-member attributes, so they serialize under their underscore names
 * and the properties merely wrap them.
 */
using System;
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects.Watchdog
{
    [DataContract(Namespace = "")]
    public class WatchDogInfo
    {
        [DataMember]
        public string _watchDogVersion;
        [DataMember]
        public DateTime _lastUpdated;

        public string WatchDogVersion
        {
            get { return _watchDogVersion; }
            set { _watchDogVersion = value; }
        }

        public DateTime LastUpdated
        {
            get { return _lastUpdated; }
            set { _lastUpdated = value; }
        }

    }
}
