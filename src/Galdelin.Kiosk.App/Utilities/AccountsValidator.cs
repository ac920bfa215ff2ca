/*
 * Local checks of the account numbers the customer types before they go to the server: a bank
 * card number by its Luhn check digit, an IBAN by its ISO 13616 check digits (mod 97). Spaces are
 * ignored in both.
 */
using System.Numerics;

namespace Utilities;

public static class AccountsValidator
{
    public static bool CheckCardNumber(string cardNumber)
    {
        var digits = cardNumber?.Replace(" ", string.Empty);
        if (string.IsNullOrEmpty(digits) || digits.Length < 12 || !digits.All(char.IsAsciiDigit))
            return false;

        var sum = 0;
        for (var i = 0; i < digits.Length; i++)
        {
            var digit = digits[digits.Length - 1 - i] - '0';
            if (i % 2 == 1)
            {
                digit *= 2;
                if (digit > 9) digit -= 9;
            }
            sum += digit;
        }

        return sum % 10 == 0;
    }

    public static bool ValidateBankAccount(string iban)
    {
        var value = iban?.Replace(" ", string.Empty).ToUpperInvariant();
        if (string.IsNullOrEmpty(value) || value.Length < 15 || value.Length > 34
            || !char.IsAsciiLetter(value[0]) || !char.IsAsciiLetter(value[1])
            || !char.IsAsciiDigit(value[2]) || !char.IsAsciiDigit(value[3])
            || !value.All(char.IsAsciiLetterOrDigit))
            return false;

        // The country code and check digits move to the end and each letter becomes its number
        // (A = 10 ... Z = 35); a valid IBAN then leaves a remainder of 1 when divided by 97.
        var rearranged = value[4..] + value[..4];
        var number = string.Concat(rearranged.Select(c => char.IsAsciiDigit(c) ? c.ToString() : (c - 'A' + 10).ToString()));
        return BigInteger.Parse(number) % 97 == 1;
    }
}
