/*
 * Data contracts for sending a batch of kiosk commands, each a command id with an argument string,
 * optionally tagged with the issuing user.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Galdelin.Kiosk.Data.BusinessObjects.Commands
{
    [DataContract(Name = "SendGenKioskCommandsArgs", Namespace = "")]
    public class SendGenKioskCommandsArgs
    {
        /// <summary>
        /// EmitDefaultValue = false drops a null UserId from the output, so readers see it as
        /// absent.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public int? UserId { get; set; }

        [DataMember]
        public List<KioskCommandArgs> Command { get; set; }
    }

    [DataContract(Name = "KioskCommandArgs", Namespace = "")]
    public class KioskCommandArgs
    {
        [DataMember]
        public int CommandId { get; set; }
        [DataMember]
        public string CommandArgs { get; set; }
    }
}
