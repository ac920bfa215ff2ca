/*
 * Fallback helpers that swap in a default when a value counts as missing: the type's default
 * value, a null or empty string, or a null or blank string, with the async version calling
 * fallback factories lazily in order.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
namespace Galdelin.Kiosk.Utilities.ExtensionHelpers
{
    public static class ValueOrDefault
    {
        /// <summary>
        /// Treats any default value as missing, not only null: 0.GetValueOrDefault(5) returns 5 and
        /// false.GetValueOrDefault(true) returns true.
        /// </summary>
        public static T GetValueOrDefault<T>(this T value, T defValue = default)
        {
            return EqualityComparer<T>.Default.Equals(value, default) ? defValue : value;
        }

        public static string ForceDefaultIfIsNullOrEmpty(this string value, string defValue = null)
        {
            return string.IsNullOrEmpty(value) ? defValue : value;
        }

        /// <summary>
        /// A whitespace-only value is kept, since only null or empty triggers the fallbacks; the
        /// first non-empty default wins, and null comes back when none qualifies.
        /// </summary>
        public static string ForceDefaultIfIsNullOrEmpty(this string value, params string[] defaults)
        {
            if (string.IsNullOrEmpty(value))
            {
                foreach (var defValue in defaults)
                {
                    if (!string.IsNullOrEmpty(defValue))
                        return defValue;
                }
                return null;
            }
            else
                return value;
        }
        public static string ForceDefaultIsNullOrWhiteSpace(this string value, params string[] defaults)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                foreach (var defValue in defaults)
                {
                    if (!string.IsNullOrWhiteSpace(defValue))
                        return defValue;
                }
                return null;
            }
            else
                return value;
        }
        /// <summary>
        /// Each factory is awaited only after the previous one gave a blank result, so factories
        /// after the first usable one never run.
        /// </summary>
        public static async Task<string> ForceDefaultIfNullOrWhiteSpaceAsync(this string value, params Func<Task<string>>[] defaults)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                foreach (var defValueFunc in defaults)
                {
                    var defValue = await defValueFunc();
                    if (!string.IsNullOrWhiteSpace(defValue))
                        return defValue;
                }
                return null;
            }
            else
                return value;
        }
    }

}
