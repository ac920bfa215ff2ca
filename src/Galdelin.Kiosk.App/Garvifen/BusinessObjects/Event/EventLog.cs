/*
 * An event as the kiosk reports it to the server: the local row id, the event code and source as
 * numbers, when it happened and its free-form data. Batches of them travel zipped.
 */
using System;
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects.Event
{
    [DataContract(Name = "EventLog", Namespace = "")]
    public class EventLog
    {
        [DataMember]
        public long EventLogID { get; set; }

        [DataMember]
        public int EventID { get; set; }

        [DataMember]
        public int EventSourceID { get; set; }

        [DataMember]
        public DateTime TimeOccured { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string BinData { get; set; }

        public override string ToString() => $"{EventLogID}: {EventSourceID}/{EventID} {TimeOccured:s} {BinData}";
    }
}
