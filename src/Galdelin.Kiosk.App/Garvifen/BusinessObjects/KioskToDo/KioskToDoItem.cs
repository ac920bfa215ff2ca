/*
 * A task the server gives the kiosk's service staff: its id, the message, the period it is valid
 * in, its status and the user it is assigned to.
 */
using System;
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects.KioskToDo
{
    [DataContract(Name = "KioskToDoItem", Namespace = "")]
    public class KioskToDoItem
    {
        [DataMember]
        public long KioskTaskId { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string Message { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public DateTime? DateFrom { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public DateTime? DateTo { get; set; }

        [DataMember]
        public int StatusId { get; set; }

        [DataMember]
        public long UserId { get; set; }
    }
}
