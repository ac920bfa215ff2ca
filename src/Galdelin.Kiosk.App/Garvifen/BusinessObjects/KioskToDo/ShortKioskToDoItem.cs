/*
 * The kiosk's answer on one task: which task, the status it was given, by whom and when.
 */
using System;
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects.KioskToDo
{
    [DataContract(Name = "ShortKioskToDoItem", Namespace = "")]
    public class ShortKioskToDoItem
    {
        [DataMember]
        public long ToDoId { get; set; }

        [DataMember]
        public int ToDoStatusId { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public long? UserId { get; set; }

        [DataMember]
        public DateTime ExecutionTime { get; set; }
    }
}
