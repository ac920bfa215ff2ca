/*
 * Describes a payment signing certificate: id, type, Base64 private and public keys, serial
 * number, creation time and the time it was sent. The two byte-array properties decode their
 * Base64 strings lazily on first read. They keep the result in private fields, so each key is
 * decoded at most once per instance.
 */
using System;

namespace Galdelin.Kiosk.Data.BusinessObjects.Certificates
{
    /// <summary>
    ///     Сертификаты ЭЦП для циклической оплаты
    /// </summary>
    public class PaymentSignCertificate
    {
        /// <summary>
        /// Cache for the decoded private key. It stays null until PrivateKeyBytes first decodes a
        /// non-empty key. After that, later changes to PrivateKey are not reflected in
        /// PrivateKeyBytes.
        /// </summary>
        private byte[] _privateKeyBytes;

        /// <summary>
        /// Cache for the decoded public key, with the same once-only rule as the private key cache.
        /// </summary>
        private byte[] _publicKeyBytes;

        /// <summary>
        /// Id сертификата
        /// </summary>
        public int CertificateId { get; set; }

        /// <summary>
        /// Тип сертификата
        /// </summary>
        public byte CertificateType { get; set; }

        /// <summary>
        /// Приватный ключ сертификата в виде строки в кодировке Base64
        /// </summary>
        public string PrivateKey { get; set; }

        /// <summary>
        /// Публичный ключ сертификата в виде строки в кодировке Base64
        /// </summary>
        public string PublicKey { get; set; }

        /// <summary>
        /// Серийный номер
        /// </summary>
        public string SerialNum { get; set; }

        /// <summary>
        /// Время создания сертификата
        /// </summary>
        public DateTime TimeCreated { get; set; }

        /// <summary>
        /// Время передачи сертификата на киоск
        /// </summary>
        public DateTime? TimeSent { get; set; }

        /// <summary>
        /// Приватный ключ сертификата в виде массива байт
        /// </summary>
        public byte[] PrivateKeyBytes
        {
            get
            {
                if (_privateKeyBytes != null)
                {
                    return _privateKeyBytes;
                }

                // A null or empty key yields a fresh zero-length array on each read and caches
                // nothing, so a key assigned later is still decoded.
                if (string.IsNullOrEmpty(PrivateKey))
                {
                    return new byte[0];
                }

                // Convert.FromBase64String throws FormatException for text that is not valid
                // Base64. On success, every later caller gets this same array, so changing its
                // bytes changes what they all see.
                return _privateKeyBytes ??
                       (_privateKeyBytes = Convert.FromBase64String(PrivateKey));
            }
        }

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

                // Same rules as the private key: empty gives a new empty array, otherwise the
                // decoded array is cached and shared.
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
