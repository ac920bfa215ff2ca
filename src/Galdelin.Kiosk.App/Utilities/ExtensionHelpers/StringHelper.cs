/*
 * Parses, cleans and formats short strings used across the kiosk code: phone numbers and operator
 * codes, masked display text, separated lists, key=value settings strings and typed values. Every
 * method is a stateless extension on string, so calls can be chained, as RemoveSpecialChars chains
 * RemoveChar. Many methods return null or empty input unchanged or fall back to a supplied default
 * instead of throwing. The settings parsers and phone helpers strip or split the input before
 * interpreting it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.ComponentModel;
using System.Globalization;
using System.Text;
using Galdelin.Kiosk.Utilities.ExtensionHelpers;


namespace Utilities.ExtensionHelpers
{
    public static class StringHelper
    {
        public static string RemoveChar(this string val, char chr)
        {
            if (string.IsNullOrEmpty(val))
            {
                return val;
            }

            return val.Replace(chr.ToString(CultureInfo.InvariantCulture), string.Empty);
        }

        public static string RemoveAtPattern(this string val, string pattern, string replacement)
        {
            if (string.IsNullOrEmpty(val))
            {
                return val;
            }

            // The pattern is compiled into a new Regex on every call, and an invalid pattern
            // throws ArgumentException here.
            var reg = new Regex(pattern);
            val = reg.Replace(val, replacement);
            return val;
        }

        /// <summary>
        /// Masks roughly half of the text and keeps totalHide / 2 characters at each end. For
        /// "12345678", totalHide is 4, so four stars sit between "12" and "78", giving "12****78".
        /// With totalHide of 1 (length 2 or 3) only the last character stays visible, so "abc"
        /// becomes "**c". A single character comes back unchanged because its mask is empty.
        /// </summary>
        public static string HideMiddle(this string text, char mask = '*')
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            var totalHide = Math.Max(text.Length / 2, 1);
            var maskTrack = new string(mask, text.Length - totalHide);
            string left, right;
            if (totalHide > 1)
            {
                left = text.Substring(0, totalHide / 2);
                right = text.Substring(text.Length - totalHide / 2);
                return left + maskTrack + right;
            }

            right = text.Substring(text.Length - totalHide);
            return maskTrack + right;
        }

        /// <summary>
        /// Inserts a space after every n characters but never after the last one, so "12345678"
        /// with n of 4 becomes "1234 5678". n must be positive, because zero makes the modulo
        /// divide by zero.
        /// </summary>
        public static string InsertSpaceEveryNCharacters(this string text, int n)
        {
            var result = new StringBuilder();
            for (var i = 0; i < text.Length; i++)
            {
                result.Append(text[i]);
                if ((i + 1) % n == 0 && i != (text.Length - 1))
                {
                    result.Append(' ');
                }
            }

            return result.ToString();
        }

        /// <summary>
        /// Does the same grouping with a regular expression: ".{4}" matches each full block of four
        /// and "$0 " writes it back followed by a space, so "123456" becomes "1234 56". The final
        /// Trim removes the space left after a last full block, and it also removes any leading or
        /// trailing whitespace of the input.
        /// </summary>
        public static string InsertSpaceEveryNCharactersRegex(this string text, int n)
        {
            var reg = ".{" + n + "}";
            var format = "$0 ";
            var r = new Regex(reg);

            var result = r.Replace(text, format);

            return result.Trim();
        }

        /// <summary>
        /// Parses "key=value;key2=value2" into a dictionary. An entry without a value, such as "b"
        /// or "c=", gets an empty value. An entry with more than one "=" keeps only its key with an
        /// empty value, and "=x" becomes key "x". Because Add is used, a repeated key throws
        /// ArgumentException.
        /// </summary>
        public static Dictionary<string, string> GetDictionary(this string properties)
        {
            var result = new Dictionary<string, string>();
            var allProperties = properties.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var item in allProperties)
            {
                var pair = item.Split(new[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
                if (pair.Length == 2)
                {
                    result.Add(pair[0], pair[1]);
                }
                else if (pair.Length > 0)
                {
                    result.Add(pair[0], string.Empty);
                }
            }

            return result;
        }

        /// <summary>
        /// Works like GetDictionary but accepts null, which reads as an empty string. Entries with
        /// more than two parts are skipped, and every pair goes through AddWithReplace instead of
        /// Add.
        /// </summary>
        public static Dictionary<string, string> StringToDictionary(this string props)
        {
            var result = new Dictionary<string, string>();
            var allProperties = (props ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var item in allProperties)
            {
                var pair = item.Split(new[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
                switch (pair.Length)
                {
                    case 1:
                        result.AddWithReplace(pair[0], string.Empty);

                        break;
                    case 2:
                        // Values are unescaped after splitting, so a value written as "a%3Bb"
                        // comes back as "a;b", and the escaped form never breaks the split on ';'
                        // and '='. Keys are not unescaped.
                        result.AddWithReplace(pair[0], pair[1].Replace("%3B", ";").Replace("%3D", "="));
                        break;
                }
            }

            return result;
        }
        
        /// <summary>
        /// Converts through the TypeDescriptor converter for T, so "42" gives 42 for int. Null,
        /// empty or unconvertible text, and any exception from the converter, give null.
        /// </summary>
        public static T? GetValue<T>(this string value) where T : struct
        {
            try
            {
                if (string.IsNullOrEmpty(value))
                {
                    return null;
                }

                var tc = TypeDescriptor.GetConverter(typeof(T));
                if (tc != null)
                {
                    return (T)tc.ConvertFromString(value);
                }

                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static T GetValueOrDefault<T>(this string value, T? defaultValue = null) where T : struct
        {
            var r = value.GetValue<T>();
            // A missing or unparseable value falls back to defaultValue, and when that is also
            // null, to default(T), such as 0 for int.
            return r ?? defaultValue.GetValueOrDefault();
        }

        /// <summary>
        /// Returns defaultValue for null or empty input, and ForceDefaultIfNullOrEmpty below
        /// behaves the same way.
        /// </summary>
        public static string GetValueOrDefault(this string value, string defaultValue = null)
        {
            return string.IsNullOrEmpty(value) ? defaultValue : value;
        }

        public static string ForceDefaultIfNullOrEmpty(this string value, string defaultValue = null)
        {
            return !string.IsNullOrEmpty(value) ? value : defaultValue;
        }

        public static string ForceNullIfEmpty(this string value)
        {
            return !string.IsNullOrEmpty(value) ? value : null;
        }

        public static List<string> GetList(this string value, char[] separator = null)
        {
            separator = separator ?? new[] { ',', ';' };
            // Splits on ',' and ';' by default, drops empty pieces and trims the rest. A blank
            // piece is trimmed after the filter, so "a, ;b" gives "a", "" and "b". Null input
            // gives an empty list.
            return value?.Split(separator)?.Where(x => !string.IsNullOrEmpty(x))?.Select(x => x.Trim())?.ToList() ?? new List<string>();
        }

        public static List<string> GetNullableList(this string value, char[] separator = null, List<string> defValue = null)
        {
            separator = separator ?? new[] { ',', ';' };
            // Behaves like GetList, except that null input returns defValue, which itself defaults
            // to null.
            return value?.Split(separator)?.Where(x => !string.IsNullOrEmpty(x))?.Select(x => x.Trim())?.ToList() ?? defValue;
        }

        public static HashSet<string> GetHashSet(this string value, char[] separator = null)
        {
            return new HashSet<string>(GetList(value, separator));
        }

        public static List<int> GetListInt(this string value, char[] separator = null)
        {
            separator = separator ?? new[] { ',', ';' };
            // Unparseable pieces become 0 through TryParse, and every 0 is then dropped, so
            // "1,x,0,3" gives 1 and 3 and a literal zero can never be kept.
            return value?.Split(separator)?.Where(x => !string.IsNullOrEmpty(x))?.Select(x =>
                {
                    int.TryParse(x, out var v);
                    return v;
                })?.Where(x => x != 0)?
                .ToList() ?? new List<int>();

        }

        /// <summary>
        /// Strips every non-digit, keeps the last ten digits and prints them with a custom numeric
        /// format whose zeros pad the leading digits, so "+38 (050) 111-22-33" becomes "050 111 22
        /// 33". Fewer than ten digits give an empty string.
        /// </summary>
        public static string GetFormattedPhoneWithoutCountryCode(this string phoneNumber, string format = "000 000 00 00")
        {
            var num = Regex.Replace(phoneNumber, "[^\\d]", "");

            if (num.Length >= 10)
            {
                num = num.Substring(num.Length - 10, 10);
                return string.Format("{0:" + format + "}", long.Parse(num));
            }
            return string.Empty;
        }

        /// <summary>
        /// Keeps only digits and pads short numbers to twelve digits: nine digits get "380" in
        /// front and ten get "38", so "050 111 22 33" becomes "380501112233". Other lengths come
        /// back as bare digits.
        /// </summary>
        public static string CanonizePhone(this string s)
        {
            s = new string(s?.Where(char.IsDigit).ToArray());
            if (s.Length == 9)
                s = "380" + s;
            if (s.Length == 10)
                s = "38" + s;
            return s;
        }

        public static DateTime GetDateOrDefault(this string dateStr, string format, DateTime defaultValue)
        {
            var result = defaultValue;
            if (DateTime.TryParseExact(dateStr, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
            {
                return result;
            }
            return defaultValue;
        }

        public static TimeSpan GetTimespanOrDefault(this string value, string format = "HH:mm", TimeSpan? defaultValue = null)
        {
            var result = defaultValue ?? TimeSpan.Zero;
            // Parses the text as a DateTime with the given format and the current culture and
            // keeps only its time of day, so "14:30" gives 14:30:00. Text that fails the format
            // returns defaultValue, or zero when none is given.
            if (DateTime.TryParseExact(value, format, null, DateTimeStyles.None, out var date))
            {
                result = date.TimeOfDay;
            }

            return result;
        }

        public static string RemovePrefix(this string value, string prefix)
        {
            // The prefix match ignores case, so "ABCdef" with prefix "abc" returns "def".
            if (value.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            {
                return value.Substring(prefix.Length);
            }

            return value;
        }

        public static string ForceEmptyIfNull(this string value)
        {
            return value ?? string.Empty;

        }

        /// <summary>
        /// Splits like string.Split but keeps each separator at the end of its piece, so "a,b,c"
        /// gives "a,", "b," and "c". A trailing remainder is added only when it is non-empty, so
        /// "a," gives just "a,".
        /// </summary>
        public static List<string> SplitWithSeparator(this string item, char separator)
        {
            var result = new List<string>();

            var init = 0;
            for (var i = 0; i < item.Length; i++)
            {
                if (item[i] == separator)
                {
                    result.Add(item.Substring(init, i - init) + separator);
                    init = i + 1;
                }
            }

            if (init < item.Length)
            {
                result.Add(item.Substring(init));
            }

            return result;
        }

        public static string RemoveSpecialChars(this string item)
        {
            if (item == null)
            {
                return null;
            }

            // Removes NUL, carriage return, line feed and tab characters everywhere in the string,
            // not only at the ends.
            return item.RemoveChar('\0').RemoveChar('\r').RemoveChar('\n').RemoveChar('\t');
        }

        /// <summary>
        /// Returns a three-digit operator code that starts with '0'. It strips non-digits, then
        /// cuts off a leading "380", or else a leading "38". If what remains starts with '0', its
        /// first three digits are returned; otherwise '0' is put before its first two. "+380 67 123
        /// 4567" and "0671234567" both give "067". Null comes back for empty input or when too few
        /// digits remain.
        /// </summary>
        public static string GetUaMobileOperatorCode(this string input)
        {
            if (string.IsNullOrEmpty(input))
                return null;

            var digits = Regex.Replace(input, @"[^0-9]", "");
            if (digits.Length == 0)
                return null;

            if (digits.StartsWith("380"))
                digits = digits.Substring(3);
            else if (digits.StartsWith("38"))
                digits = digits.Substring(2);

            if (digits.Length == 0)
                return null;

            string operatorCode;

            if (digits[0] == '0')
            {
                if (digits.Length < 3)
                    return null;

                operatorCode = digits.Substring(0, 3);
            }
            else
            {
                if (digits.Length < 2)
                    return null;

                operatorCode = "0" + digits.Substring(0, 2);
            }

            return operatorCode;
        }

        public static string TrimTrailingPunctuation(this string input)
        {
            // Strips any run of the listed closing punctuation and quotes from the end, so
            // "done)." becomes "done".
            return input.TrimEnd('.', ',', ';', ':', ')', ']', '>', '"', '\'');
        }
    }
}
