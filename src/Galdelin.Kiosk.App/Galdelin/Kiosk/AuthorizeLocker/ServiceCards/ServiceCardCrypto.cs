/*
 * Derives PBKDF2 hashes. Card numbers use the shared pepper as salt, so the same card always gives
 * the same hex hash, which can be looked up. PINs get a new random salt for each record and are
 * checked by hashing again.
 */
namespace Galdelin.Kiosk.AuthorizeLocker.ServiceCards;

using System.Security.Cryptography;
using System.Text;

public static class ServiceCardCrypto
{
    public const int PinIterations = 50000;

    public const int CardIterations = 20000;

    public const int MinPepperLength = 8;

    private const int SaltLength = 16;
    private const int PinHashLength = 32;
    private const int CardHashLength = 32;

    public static string HashCard( string pan, byte[] pepper )
    {
        if ( string.IsNullOrEmpty(pan) )
        {
            throw new ArgumentException("PAN is empty", nameof(pan));
        }

        if ( pepper is null || pepper.Length < MinPepperLength )
        {
            throw new ArgumentException("Pepper is empty or too short", nameof(pepper));
        }

        // Only digits count, so "4111 1111" and "4111-1111" hash the same. The 32 derived bytes
        // become 64 lowercase hex characters.
        var derived = Rfc2898DeriveBytes.Pbkdf2(NormalizePan(pan), pepper, CardIterations, HashAlgorithmName.SHA1, CardHashLength);
        return Convert.ToHexString(derived).ToLowerInvariant();
    }

    /// <summary>
    /// Gives a short prefix for logs. A 64-character hash yields its first 8 characters, values of
    /// 8 or fewer come back unchanged, and null or empty gives an empty string.
    /// </summary>
    public static string Fingerprint( string? cardHash ) =>
        string.IsNullOrEmpty(cardHash) ? string.Empty :
        cardHash.Length > 8 ? cardHash[..8] : cardHash;

    public static byte[] NewSalt() => RandomNumberGenerator.GetBytes(SaltLength);

    public static string HashPin( string? pin, byte[] salt )
    {
        // A null PIN is hashed as an empty string, so it still yields a hash instead of throwing.
        var derived = Rfc2898DeriveBytes.Pbkdf2(pin ?? string.Empty, salt, PinIterations, HashAlgorithmName.SHA1, PinHashLength);

        return Convert.ToBase64String(derived);
    }

    public static bool VerifyPin( string? pin, string? saltBase64, string? expectedHashBase64 )
    {
        if ( string.IsNullOrEmpty(saltBase64) || string.IsNullOrEmpty(expectedHashBase64) )
        {
            return false;
        }

        byte[] salt, expected;
        try
        {
            salt = Convert.FromBase64String(saltBase64);
            expected = Convert.FromBase64String(expectedHashBase64);
        }
        catch ( FormatException )
        {
            return false;
        }

        // Hashes again with the stored salt and decodes the result back to bytes. The comparison
        // then runs on raw bytes, and FixedTimeEquals returns false when the lengths differ.
        var actual = Convert.FromBase64String(HashPin(pin, salt));

        return CryptographicOperations.FixedTimeEquals(actual, expected);
    }

    private static string NormalizePan( string pan )
    {
        var builder = new StringBuilder(pan.Length);
        foreach ( var ch in pan )
        {
            if ( char.IsDigit(ch) )
            {
                builder.Append(ch);
            }
        }

        return builder.ToString();
    }
}
