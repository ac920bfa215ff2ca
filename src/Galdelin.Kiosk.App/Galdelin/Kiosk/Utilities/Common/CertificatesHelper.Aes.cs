/*
 * The AES cipher of the secrets kept in the database (certificate private keys, service card
 * secrets): AES-256-CBC with PKCS#7 padding, the key derived from the certificate's RSA modulus
 * with PBKDF2 (SHA-256, 1000 rounds) and a random salt; the stored text is the base64 of salt, IV
 * and ciphertext. Current is the kiosk's certificate.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Galdelin.Kiosk.Processing.Certificates.Common.Implementations;

namespace Galdelin.Kiosk.Utilities.Common
{
    public static partial class CertificatesHelper
    {
        private const int AesSaltBytes = 16;
        private const int AesIvBytes = 16;
        private const int AesKeyDerivationRounds = 1000;

        public static X509Certificate2 Current => Certificates.Current;

        public static string EncryptAesBase64(string value, X509Certificate2 certificate)
        {
            if (value == null)
            {
                return null;
            }

            var salt = RandomNumberGenerator.GetBytes(AesSaltBytes);
            using var aes = CreateAes(certificate, salt);
            aes.IV = RandomNumberGenerator.GetBytes(AesIvBytes);
            var cipherText = aes.EncryptCbc(Encoding.UTF8.GetBytes(value), aes.IV);
            return Convert.ToBase64String([.. salt, .. aes.IV, .. cipherText]);
        }

        public static string DecryptAesBase64(string value, X509Certificate2 certificate)
        {
            if (value == null)
            {
                return null;
            }

            var data = Convert.FromBase64String(value);
            using var aes = CreateAes(certificate, data[..AesSaltBytes]);
            var iv = data[AesSaltBytes..(AesSaltBytes + AesIvBytes)];
            return Encoding.UTF8.GetString(aes.DecryptCbc(data[(AesSaltBytes + AesIvBytes)..], iv));
        }

        private static Aes CreateAes(X509Certificate2 certificate, byte[] salt)
        {
            using var rsa = certificate?.GetRSAPublicKey()
                ?? throw new CryptographicException("There is no kiosk certificate to derive the key from.");
            var modulus = rsa.ExportParameters(false).Modulus;
            var aes = Aes.Create();
            aes.Key = Rfc2898DeriveBytes.Pbkdf2(modulus, salt, AesKeyDerivationRounds, HashAlgorithmName.SHA256, 32);
            return aes;
        }
    }
}
