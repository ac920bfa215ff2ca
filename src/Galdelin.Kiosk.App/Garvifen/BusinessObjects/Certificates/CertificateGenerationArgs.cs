/*
 * What the kiosk sends to get a client certificate: the kiosk id, the CSR in PEM, the serial of the
 * certificate it replaces (empty for a new kiosk) and the machine's serials. A service engineer's
 * request also carries the login and password, which travel only in the UserInfo header; a remote command
 * carries the user id instead.
 */
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects.Certificates
{
    [DataContract(Name = "CertificateGenerationArgs", Namespace = "")]
    public class CertificateGenerationArgs
    {
        [DataMember]
        public int KioskID { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public int? UserID { get; set; }

        public string Login { get; set; }

        public string Password { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string CertificateSerial { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string WindowsSerial { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string BillAcceptorSerialNumber { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string HddSerialNumber { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string CsrPem { get; set; }
    }
}
