/*
 * The server's answers for a non-cash payment. Starting one gives the id the confirmation later
 * refers to; confirming one tells whether it went through, why not, and what to show the client.
 */
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects.NonCashPayments
{
    [DataContract(Name = "OutStartNcpArgs", Namespace = "")]
    public class OutStartNcpArgs
    {
        [DataMember]
        public int? NcpId { get; set; }
    }

    [DataContract(Name = "OutConfirmNcpArgs", Namespace = "")]
    public class OutConfirmNcpArgs
    {
        [DataMember]
        public bool Result { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public NcpConfirmError? NcpConfirmError { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string ClientDisplayMessage { get; set; }
    }
}
