/*
 * Encrypts a string with a key derived from given bytes and returns Base64 of the salt, IV and
 * ciphertext joined in that order. The generic overload serializes its input to JSON and uses the
 * RSA modulus of a certificate's public key as those bytes, so only public key data is read.
 */
using System;
using System.Linq;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Newtonsoft.Json;

namespace Galdelin.Kiosk.Integration.Api.Encryption
{
    internal class AesEncryptor : IAesEncryptor
    {
        private const int BlockSize = 128;
        private const int DerivationIterations = 1000;
        private static readonly int SaltSize = 16;

        public string Encrypt<T>(T input, X509Certificate2 certificate)
        {
            var rawData = JsonConvert.SerializeObject(input);

            var publicKey = certificate.GetRSAPublicKey();
            if (publicKey == null)
            {
                throw new ArgumentNullException($"Certificate {certificate} is expected to have RSA Public Key");
            }

            var rsaParameters = publicKey.ExportParameters(false);
            return Encrypt(rawData, rsaParameters.Modulus);
        }

        public string Encrypt(string data, byte[] key)
        {
            var passwordSalt = GetRandomBytes();
            var initializationVector = GetRandomBytes();
            var dataAsBytes = Encoding.UTF8.GetBytes(data);

            var passwordBytes = new Rfc2898DeriveBytes(key, passwordSalt, DerivationIterations);
            // Key length is key.Length / 8, capped at 32. A 256-byte modulus gives 32 bytes and a
            // 128-byte one gives 16; Rijndael accepts only 16, 24 or 32, so other lengths are
            // rejected by CreateEncryptor.
            var passwordKey = passwordBytes.GetBytes(Math.Min(key.Length / 8, 32));

            var symmetricKey = new RijndaelManaged();
            symmetricKey.BlockSize = BlockSize;
            symmetricKey.Mode = CipherMode.CBC;
            symmetricKey.Padding = PaddingMode.PKCS7;

            using (var symmetricKeyInternal = symmetricKey)
            {
                using (var encryptor = symmetricKeyInternal.CreateEncryptor(passwordKey, initializationVector))
                {
                    using (var memoryStream = new MemoryStream())
                    {
                        using (var cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                        {
                            // Disposing cryptoStream before ToArray flushes the final PKCS7-padded
                            // block. For example, 5 input bytes become 16 cipher bytes, so the
                            // output is 16+16+16 = 48 bytes, or 64 Base64 characters.
                            cryptoStream.Write(dataAsBytes);
                        }

                        var cipherTextBytes = memoryStream.ToArray();
                        var concatBytes = passwordSalt.Concat(initializationVector).Concat(cipherTextBytes).ToArray();
                        return Convert.ToBase64String(concatBytes);
                    }
                }
            }
        }

        /// <summary>
        /// SaltSize of 16 serves for both the salt and the IV, and 16 bytes matches the 128-bit
        /// block size that CBC needs for its IV.
        /// </summary>
        private static byte[] GetRandomBytes()
        {
            var randomBytes = new byte[SaltSize];
            using (var rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(randomBytes);
                return randomBytes;
            }
        }
    }
}
