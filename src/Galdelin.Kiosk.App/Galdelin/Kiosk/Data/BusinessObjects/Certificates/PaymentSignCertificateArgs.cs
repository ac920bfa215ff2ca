/*
 * Serializable form of a certificate's public part, sent with a kiosk id, type, serial number and
 * creation time; it carries no private key. PublicKeyBytes decodes PublicKey from Base64 on first
 * read and caches the result.
 */
using System;
using System.Runtime.Serialization;

namespace Galdelin.Kiosk.Data.BusinessObjects.Certificates
{
    [DataContract(Name = "PaymentSignCertificateArgs", Namespace = "")]
    public class PaymentSignCertificateArgs
    {
        /// <summary>
        /// Not a data member, so the cache is never serialized. The same goes for PublicKeyBytes.
        /// </summary>
        private byte[] _publicKeyBytes;

        /// <summary>
        /// With EmitDefaultValue = false, a KioskId or CertificateType of 0, a null key or serial,
        /// and a TimeCreated of DateTime.MinValue are all left out of the output.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public int KioskId { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public byte CertificateType { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string PublicKey { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string SerialNum { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public DateTime TimeCreated { get; set; }

        /// <summary>
        /// Публичный ключ сертификата в виде массива байт
        /// </summary>
        public byte[] PublicKeyBytes
        {
            get
            {
                if (_publicKeyBytes != null)
                {
                    return _publicKeyBytes;
                }

                if (string.IsNullOrEmpty(PublicKey))
                {
                    return new byte[0];
                }

                return _publicKeyBytes ??
                       (_publicKeyBytes = Convert.FromBase64String(PublicKey));
            }
        }
    }
}
