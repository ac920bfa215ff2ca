/*
 * Rewrites characters that a printer code page may not hold into plainer equivalents before
 * printing: the Ukrainian і and ґ, typographic apostrophes and quotes, long dashes and the
 * ellipsis. Without an encoding the full table applies. With an encoding, only the entries it
 * cannot round-trip are used, worked out once per code page and cached.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text;

namespace PrintersManager.Printers.Other
{
    public static class PrinterTextExtensions
    {
        private static readonly Dictionary<char, string> Replacements =
            new()
            {
                { 'і', "i" },
                { 'І', "I" },

                { 'ґ', "г" },
                { 'Ґ', "Г" },

                { 'ʼ', "'" },
                { '’', "'" },
                { '‘', "'" },

                { '«', "\"" },
                { '»', "\"" },
                { '“', "\"" },
                { '”', "\"" },

                { '—', "-" },
                { '–', "-" },

                { '…', "..." }
            };

        /// <summary>
        /// Keyed by CodePage alone, so Encoding instances with the same code page but different
        /// fallbacks share one cached subset. GetOrAdd may run the factory more than once under
        /// contention, which only repeats the same probe.
        /// </summary>
        private static readonly ConcurrentDictionary<int, Dictionary<char, string>> ReplacementsByCodePage =
            new ConcurrentDictionary<int, Dictionary<char, string>>();

        public static string ToPrintable(this string text)
        {
            return Replace(text, Replacements);
        }

        public static string ToPrintable(this string text, Encoding encoding)
        {
            return Replace(text, encoding == null ? Replacements : GetReplacements(encoding));
        }

        private static Dictionary<char, string> GetReplacements(Encoding encoding)
        {
            return ReplacementsByCodePage.GetOrAdd(encoding.CodePage, _ =>
            {
                var result = new Dictionary<char, string>();

                foreach (var pair in Replacements)
                {
                    if (!IsSupported(encoding, pair.Key))
                        result.Add(pair.Key, pair.Value);
                }

                return result;
            });
        }

        private static bool IsSupported(Encoding encoding, char c)
        {
            var value = new[] { c };
            // A character counts as supported when encoding and then decoding it gives back that
            // same single character; a fallback result such as '?' fails the test.
            try
            {
                return encoding.GetString(encoding.GetBytes(value)) == new string(value);
            }
            catch (EncoderFallbackException)
            {
                return false;
            }
        }

        private static string Replace(string text, Dictionary<char, string> replacements)
        {
            if (string.IsNullOrEmpty(text) || replacements.Count == 0)
                return text;

            StringBuilder sb = null;

            for (var i = 0; i < text.Length; i++)
            {
                if (replacements.TryGetValue(text[i], out var replacement))
                {
                    // The builder is created at the first hit and copies the untouched prefix, so
                    // "a—b" becomes "a", then "-", then "b". When nothing matches, the original
                    // string instance is returned.
                    sb ??= new StringBuilder(text.Length + 8).Append(text, 0, i);
                    sb.Append(replacement);
                }
                else
                {
                    sb?.Append(text[i]);
                }
            }

            return sb != null ? sb.ToString() : text;
        }
    }
}
