/*
 * Holds mail server host, port, credentials and an SSL flag. Port and Ssl are always serialized,
 * even as 0 or false, while a null host, user name or password is left out.
 */
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects
{
    [DataContract(Name = "SmtpSettings", Namespace = "")]
    public class SmtpSettings
    {
        [DataMember(EmitDefaultValue = false)]
        public string Host { get; set; }

        [DataMember]
        public int Port { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string Username { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string Password { get; set; }

        [DataMember]
        public bool Ssl { get; set; }
    }
}
