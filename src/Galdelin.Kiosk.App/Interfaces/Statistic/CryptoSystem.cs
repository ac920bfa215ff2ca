/*
 * MD5 of a string's UTF-8 bytes as upper-case hex, the form the kiosk's other MD5 strings take.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Interfaces.Statistic
{
    public class CryptoSystem : ICryptoSystem
    {
        public string GetMD5Hash(string str) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(str)));
    }
}
