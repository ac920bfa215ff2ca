/*
 * Supplies the local database password. It is a key that AES.GetEncryptDatabaseKey derives from
 * the kiosk X509 certificate's serial number, or a fixed fallback constant when no certificate is
 * present.
 */
using AESCrypto;
using Galdelin.Kiosk.Interfaces.Certificates;
using Interfaces.Certificates;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Galdelin.Kiosk.Processing.Certificates
{
    public class DbCryptoProvider : IDbCryptoProvider
    {
        private readonly AES          _aes;
        private ICertificateAccessor _certificateAccessor;

        private const string         DefaultPassword = "default_password";

        public DbCryptoProvider(ICertificateAccessor certificateAccessor, AES aes)
        {
            _aes = aes;
            _certificateAccessor = certificateAccessor;
        }

        public bool   HasDbPassword
        {
            get
            {
                // True only when both the accessor and its certificate are present.
                return _certificateAccessor?.Certificate != null;
            }
        }

        public string GetDbPassword() {
            X509Certificate2 certificate = _certificateAccessor.Certificate;
            // Without a certificate the fixed DefaultPassword is returned; HasDbPassword lets
            // callers tell the two cases apart.
            if (certificate == null) return DefaultPassword;
            return _aes.GetEncryptDatabaseKey(certificate.SerialNumber);
        }
    }
}
