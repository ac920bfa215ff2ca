/*
 * Encrypts either any input with a certificate or a string with a raw key, returning text.
 */
using System.Security.Cryptography.X509Certificates;

namespace Galdelin.Kiosk.Integration.Api
{
    public interface IAesEncryptor
    {
        string Encrypt<T>(T input, X509Certificate2 certificate);

        string Encrypt(string data, byte[] key);
    }
}
