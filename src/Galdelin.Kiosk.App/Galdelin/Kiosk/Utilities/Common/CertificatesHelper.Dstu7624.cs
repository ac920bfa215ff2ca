/*
 * The DSTU 7624 (Kalyna) cipher of the payment bodies, over BouncyCastle's engine: Kalyna-256 with
 * a 256-bit key in CBC mode with PKCS#7 padding. As with the token request (AesEncryptor), the key
 * is derived from the certificate's RSA modulus with PBKDF2 (1000 rounds) and a random salt, and
 * the output is salt, IV and ciphertext in one array. The certificate is the request's own or,
 * without one, the kiosk's current certificate as the certificate accessor holds it (the one the
 * requests are signed with, read again after a new certificate is imported). DecryptResponseAsync
 * reads an encrypted reply, {"Data":"base64"}, and gives back a response whose body is the plain
 * JSON.
 */
using System.Net.Http;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Galdelin.Kiosk.Utilities.Common.DI;
using Interfaces.Certificates;
using Garvifen.BusinessObjects;
using Newtonsoft.Json;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Paddings;
using Org.BouncyCastle.Crypto.Parameters;

namespace Galdelin.Kiosk.Utilities.Common
{
    public static partial class CertificatesHelper
    {
        private const int Dstu7624BlockBytes = 32;
        private const int Dstu7624SaltBytes = 16;
        private const int Dstu7624KeyDerivationRounds = 1000;

        public static bool EncryptDSTU7624(byte[] data, out byte[] encrypted, X509Certificate2 certificate = null)
        {
            encrypted = null;
            var modulus = GetModulus(certificate);
            if (data == null || modulus == null)
            {
                return false;
            }

            var salt = RandomNumberGenerator.GetBytes(Dstu7624SaltBytes);
            var iv = RandomNumberGenerator.GetBytes(Dstu7624BlockBytes);
            var cipherText = RunDstu7624(true, DeriveDstu7624Key(modulus, salt), iv, data);
            encrypted = salt.Concat(iv).Concat(cipherText).ToArray();
            return true;
        }

        public static bool DecryptDSTU7624(byte[] data, out byte[] decrypted, X509Certificate2 certificate = null)
        {
            decrypted = null;
            var modulus = GetModulus(certificate);
            if (data == null || modulus == null || data.Length < Dstu7624SaltBytes + Dstu7624BlockBytes)
            {
                return false;
            }

            var salt = data[..Dstu7624SaltBytes];
            var iv = data[Dstu7624SaltBytes..(Dstu7624SaltBytes + Dstu7624BlockBytes)];
            decrypted = RunDstu7624(false, DeriveDstu7624Key(modulus, salt), iv, data[(Dstu7624SaltBytes + Dstu7624BlockBytes)..]);
            return true;
        }

        public static async Task<HttpResponseMessage> DecryptResponseAsync(this HttpResponseMessage response, X509Certificate2 certificate = null)
        {
            var body = await response.Content.ReadAsStringAsync();
            var encrypted = JsonConvert.DeserializeObject<EncryptedResponse>(body)?.Data as string;
            if (string.IsNullOrEmpty(encrypted)
                || !DecryptDSTU7624(Convert.FromBase64String(encrypted), out var plain, certificate))
            {
                throw new InvalidOperationException("Не вдалося розшифрувати відповідь");
            }

            var headers = response.Content.Headers;
            response.Content = new StringContent(Encoding.UTF8.GetString(plain), Encoding.UTF8, headers.ContentType?.MediaType ?? "application/json");
            return response;
        }

        private static byte[] GetModulus(X509Certificate2 certificate)
        {
            using var rsa = (certificate ?? DependencyManager.Resolve<ICertificateAccessor>()?.Certificate)?.GetRSAPublicKey();
            return rsa?.ExportParameters(false).Modulus;
        }

        private static byte[] DeriveDstu7624Key(byte[] modulus, byte[] salt) =>
            Rfc2898DeriveBytes.Pbkdf2(modulus, salt, Dstu7624KeyDerivationRounds, HashAlgorithmName.SHA256, Dstu7624BlockBytes);

        private static byte[] RunDstu7624(bool encrypt, byte[] key, byte[] iv, byte[] input)
        {
            var cipher = new PaddedBufferedBlockCipher(new CbcBlockCipher(new Dstu7624Engine(Dstu7624BlockBytes * 8)), new Pkcs7Padding());
            cipher.Init(encrypt, new ParametersWithIV(new KeyParameter(key), iv));
            return cipher.DoFinal(input);
        }
    }
}
