/*
 * Validates Ukrainian tax codes as string extension methods: ten-digit personal codes and
 * eight-digit company codes. CheckInnData computes the check digit and also derives gender and
 * birth date from the same digits. The boolean helpers reuse it.
 */
using System;
using System.Linq;

namespace Galdelin.Kiosk.Utilities.Validators
{
    public static class GovCodesValidator
    {
        public static INN CheckInnData(this string inn)
        {
            if (inn.Length != 10 || inn.Any(c => c < '0' || c > '9'))
                return new INN();

            // Перевірка контрольної цифри
            var weights = new[] { -1, 5, 7, 9, 4, 6, 10, 5, 7 };
            var multiplied = 0;

            // Example: "1234567890" gives 1×-1 + 2×5 + 3×7 + 4×9 + 5×4 + 6×6 + 7×10 + 8×5 + 9×7 =
            // 295. 295 % 11 = 9, which does not match the last digit 0, so the code is invalid.
            for (var i = 0; i < 9; i++)
            {
                multiplied += (inn[i] - '0') * weights[i];
            }

            var mod = multiplied % 11;
            var controlDigit = mod == 10 ? 0 : mod;

            var isValid = controlDigit == inn[9] - '0';

            // Стать
            var gender = (inn[8] - '0') % 2 == 0 ? "жінка" : "чоловік";

            // Дата народження
            var dayCount = int.Parse(inn.Substring(0, 5));
            // The first five digits count days after 31 December 1899, so 00001 is 1 January 1900.
            var birthDate = new DateTime(1899, 12, 31).AddDays(dayCount);

            return new INN()
            {
                IsChecksumValid = isValid,
                Gender = gender,
                BirthDate = birthDate
            };
        }

        public static bool IsINNValid(this string inn)
        {
            return CheckInnData(inn).IsChecksumValid;
        }

        public static bool IsEDRPOUValid(this string edrpou)
        {
            if (edrpou.Length != 8 || !long.TryParse(edrpou, out _))
                return false;

            int[] weights1 = { 1, 2, 3, 4, 5, 6, 7 };
            int[] weights2 = { 7, 1, 2, 3, 4, 5, 6 };

            var digits = edrpou.Select(c => c - '0').ToArray();
            var checksum = digits[7];

            int sum;
            // Codes whose first three digits fall from 300 to 599 use the rotated weights.
            if (digits[0] * 10000000 + digits[1] * 1000000 + digits[2] * 100000 >= 30000000 &&
                digits[0] * 10000000 + digits[1] * 1000000 + digits[2] * 100000 < 60000000)
            {
                sum = digits.Take(7).Select((digit, i) => digit * weights2[i]).Sum();
            }
            else
            {
                // Example: "12345678" gives 1+4+9+16+25+36+49 = 140, and 140 % 11 = 8, which
                // matches the last digit, so the code is valid.
                sum = digits.Take(7).Select((digit, i) => digit * weights1[i]).Sum();
            }

            var mod11 = sum % 11;

            if (mod11 == 10)
            {
                // Альтернативні ваги при mod11 == 10
                int[] alternativeWeights1 = { 3, 4, 5, 6, 7, 8, 9 };
                int[] alternativeWeights2 = { 9, 3, 4, 5, 6, 7, 8 };

                var firstThree = digits[0] * 100 + digits[1] * 10 + digits[2];
                var alternativeWeights = firstThree >= 300 && firstThree < 600 ? alternativeWeights2 : alternativeWeights1;

                sum = digits.Take(7).Select((digit, i) => digit * alternativeWeights[i]).Sum();
                mod11 = sum % 11;

                if (mod11 == 10)
                {
                    mod11 = 0;
                }
            }

            return mod11 == checksum;
        }


        public class INN
        {
            public bool IsChecksumValid { get; set; }
            public string Gender { get; set; }
            public DateTime? BirthDate { get; set; }
        }

        public static bool CheckIfInnInStrValid(this string code)
        {
            if (string.IsNullOrEmpty(code)) return false;

            // Only ten-character strings are checked; any other non-empty length passes as valid.
            if (code.Length == 10)
                return code.IsINNValid();
            else
                return true;
        }
    }
}
