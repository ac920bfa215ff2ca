/*
 * Stand-in for CipherWrapperLib, a native signing library that no registry serves. Only the four
 * members the payment signing (045 CertificateManager) calls, over .NET's own RSA: keys are PKCS#1
 * DER (the private key) and SubjectPublicKeyInfo DER (the public key), hashes are SHA-256 and
 * signatures RSA PKCS#1 v1.5. Like the library, the methods answer 0 on success and a non-zero
 * code on failure.
 */
using System.Security.Cryptography;

namespace CipherWrapperLib
{
    public static class CipherWrapper
    {
        public const int Ok = 0;
        public const int Failed = 1;

        public static int GenerateRSAKeys(out byte[] privateKey, out byte[] publicKey, int keySize)
        {
            privateKey = null;
            publicKey = null;
            try
            {
                using var rsa = RSA.Create(keySize);
                privateKey = rsa.ExportRSAPrivateKey();
                publicKey = rsa.ExportSubjectPublicKeyInfo();
                return Ok;
            }
            catch (CryptographicException)
            {
                return Failed;
            }
        }

        /// <summary>
        /// The SHA-256 of data. The key (either half of a pair) is only checked to be a key, so the
        /// signer and the verifier get the same hash.
        /// </summary>
        public static int ComputeHash(byte[] data, out byte[] hash, byte[] key)
        {
            hash = null;
            if (data == null || LoadKey(key) is not RSA rsa)
            {
                return Failed;
            }
            rsa.Dispose();
            hash = SHA256.HashData(data);
            return Ok;
        }

        public static int CreateSign(byte[] privateKey, byte[] hash, out byte[] signature)
        {
            signature = null;
            using RSA rsa = LoadKey(privateKey);
            if (rsa == null || hash == null)
            {
                return Failed;
            }
            try
            {
                signature = rsa.SignHash(hash, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                return Ok;
            }
            catch (CryptographicException)
            {
                return Failed;
            }
        }

        public static bool VerifySign(byte[] publicKey, byte[] hash, byte[] signature)
        {
            using RSA rsa = LoadKey(publicKey);
            return rsa != null && hash != null && signature != null
                && rsa.VerifyHash(hash, signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        }

        /// <summary>
        /// Reads a private key (PKCS#1) or a public key (SubjectPublicKeyInfo); null when it is
        /// neither.
        /// </summary>
        private static RSA LoadKey(byte[] key)
        {
            if (key == null || key.Length == 0)
            {
                return null;
            }
            var rsa = RSA.Create();
            try
            {
                rsa.ImportRSAPrivateKey(key, out _);
                return rsa;
            }
            catch (CryptographicException)
            {
            }
            try
            {
                rsa.ImportSubjectPublicKeyInfo(key, out _);
                return rsa;
            }
            catch (CryptographicException)
            {
                rsa.Dispose();
                return null;
            }
        }
    }
}
