/*
 * Derives the local database's key from the kiosk certificate's serial number: the serial's
 * SHA-256 as uppercase hex, so one certificate always opens the same database file, and a new
 * certificate means a rekey (DbCryptoService).
 */
using System.Security.Cryptography;
using System.Text;

namespace AESCrypto
{
    public class AES
    {
        public string GetEncryptDatabaseKey(string serialNumber) =>
            Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(serialNumber)));
    }
}
