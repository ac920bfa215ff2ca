/*
 * Describes one paid service within a payment, as held in InValidateArgs.PaidServices: ids,
 * amount, client commission and free-form properties. Every member has EmitDefaultValue = false,
 * so zero ids and amounts and a null Props are left out of output and read back as defaults.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects
{
    [DataContract(Name = "PaidService", Namespace = "")]
    public class PaidService
    {
        [DataMember(EmitDefaultValue = false)]
        public long PayId { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public int ServiceId { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public decimal PayAmount { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public decimal ClientCommAmount { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public Dictionary<string, string> Props { get; set; }
    }
}
