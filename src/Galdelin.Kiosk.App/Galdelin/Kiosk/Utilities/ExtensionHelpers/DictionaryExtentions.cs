/*
 * Helpers over dictionaries: add-or-replace writes, typed reads from string-to-object bags, and
 * three ways to compare string-to-string dictionaries. The typed readers combine TryGetValue with
 * an is, as or unboxing step, and treat a null dictionary as a missing key instead of throwing.
 * The comparers either walk the pairs directly or reduce each dictionary to a SHA-256 fingerprint
 * built by GetDictionaryHash, and AreEqualByHash skips hashing when the counts already differ.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Galdelin.Kiosk.Utilities.ExtensionHelpers
{
    public static class DictionaryExtentions
    {
        /// <summary>
        /// Leaves exactly one entry for the key, holding the new value, whether or not the key
        /// existed; a null dictionary throws on ContainsKey.
        /// </summary>
        public static void AddWithReplace<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue value)
        {
            if (dictionary.ContainsKey(key))
                dictionary[key] = value;
            else
                dictionary.Add(key, value);
        }

        /// <summary>
        /// True only when the key exists and its value is a T; a stored null, a value of another
        /// type or a null dictionary all give false.
        /// </summary>
        public static bool HasVariable<T>(this Dictionary<string, object> items, string key)
        {
            object value;
            return items?.TryGetValue(key, out value) == true && value is T;
        }

        /// <summary>
        /// Uses as, so a present key holding a value of another type returns null, the same as a
        /// missing key.
        /// </summary>
        public static T ValueFor<T>(this Dictionary<string, object> items, string key) where T : class
        {
            object value;
            if (items?.TryGetValue(key, out value) == true)
                return value as T;
            return null;
        }
        /// <summary>
        /// Returns false both for a missing key and for a value that is null or not a T, and in
        /// both cases value is set to null.
        /// </summary>
        public static bool ValueFor<T>(this Dictionary<string, object> items, string key, out T value) where T : class
        {
            object obj;
            if (items?.TryGetValue(key, out obj) == true)
            {
                value = obj as T;
                return value != null;
            }
            value = null;
            return false;
        }
        /// <summary>
        /// Unboxes directly, so a present value must be a boxed T: an int stored under the key and
        /// read as long throws InvalidCastException instead of returning null.
        /// </summary>
        public static T? Value<T>(this Dictionary<string, object> items, string key) where T : struct
        {
            object value;
            if (items?.TryGetValue(key, out value) == true)
                return (T)value;
            return null;
        }
        public static void SetValue(this Dictionary<string, object> items, string key, object value)
        {
            if (items.ContainsKey(key))
                items[key] = value;
            else
                items.Add(key, value);
        }

        /// <summary>
        /// Reports whether the key existed before removal, so false means nothing changed.
        /// </summary>
        public static bool RemoveValue(this Dictionary<string, object> items, string key)
        {
            if (items.ContainsKey(key))
            {
                items.Remove(key);
                return true;
            }
            else
                return false;
        }

        public static void SetValue<TKey, TValue>(this Dictionary<TKey, TValue> items, TKey key, TValue value)
        {
            if (items.ContainsKey(key))
                items[key] = value;
            else
                items.Add(key, value);
        }
        /// <summary>
        /// Unlike the SetValue helpers, never overwrites: an existing key keeps its old value and
        /// the call returns false.
        /// </summary>
        public static bool TryAdd<TKey, TValue>(this IDictionary<TKey, TValue> items, TKey key, TValue value)
        {
            if (items.ContainsKey(key))
                return false; // Ключ істнує — нічого не робимо

            items.Add(key, value);
            return true;
        }

        /// <summary>
        /// Порівнює два словника на предмет рівності пар ключ-значення, з можливістю ігнорувати певні ключі.
        /// </summary>
        /// <param name="dict1">Перший словник.</param>
        /// <param name="dict2">Другий словник.</param>
        /// <param name="ignoreKeys">Набір ключів, які слід ігнорувати при порівнянні.</param>
        /// <returns>True, якщо словники еквівалентні (після ігнорування вказаних ключів), інакше — False.</returns>
        public static bool AreEqualByValues(
          this IDictionary<string, string> dict1,
          IDictionary<string, string> dict2,
          HashSet<string> ignoreKeys = null)
        {
            // A null set ignores nothing, so the method then behaves like the two-argument
            // overload.
            ignoreKeys = ignoreKeys ?? new HashSet<string>();

            // Обчислюємо кількість ключів, які не є ігнорованими, у кожному словнику
            int count1 = dict1.Keys.Count(k => !ignoreKeys.Contains(k));
            int count2 = dict2.Keys.Count(k => !ignoreKeys.Contains(k));

            // Equal counts plus every non-ignored dict1 key being found in dict2 means the
            // non-ignored key sets match, so dict2 needs no second pass. Example: {a:1, ts:5} and
            // {a:1, ts:9} with ts ignored give counts 1 and 1, a matches, and the result is true.
            if (count1 != count2)
                return false;

            // Для кожного ключа dict1, крім ігнорованих, перевіряємо наявність і збіг значень у dict2
            foreach (var kvp in dict1)
            {
                if (ignoreKeys.Contains(kvp.Key))
                    continue;

                // String != compares values ordinally, so a difference in case is a mismatch and
                // two null values count as equal.
                if (!dict2.TryGetValue(kvp.Key, out var value2) || value2 != kvp.Value)
                    return false;
            }
            return true;
        }

        public static bool AreEqualByValues(this IDictionary<string, string> dict1,
                                      IDictionary<string, string> dict2)
        {
            // Якщо кількість ключів відрізняється, то словники точно не рівні
            if (dict1.Count != dict2.Count)
                return false;

            // Перевіряємо кожну пару ключ-значення з dict1
            foreach (var kvp in dict1)
            {
                // Якщо в dict2 відсутній ключ або значення не збігаються – повертаємо false
                if (!dict2.TryGetValue(kvp.Key, out var value2) || value2 != kvp.Value)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Keys are sorted first so the same pairs in a different insertion order give the same
        /// text. Each key and value is prefixed by its length and a colon, and a null value is
        /// written as -1:, e.g. {b:2, a:1} becomes 1:a1:1,1:b1:2 before hashing. The result is uppercase hex byte
        /// pairs joined by hyphens, as BitConverter.ToString formats them.
        /// </summary>
        public static string GetDictionaryHash(this IDictionary<string, string> dict)
        {
            using (var sha256 = System.Security.Cryptography.SHA256.Create())
            {
                // Сортуємо ключі для детермінованого порядку
                var sortedEntries = dict.OrderBy(kv => kv.Key)
                                        .Select(kv => $"{kv.Key.Length}:{kv.Key}" + (kv.Value == null ? "-1:" : $"{kv.Value.Length}:{kv.Value}"));
                string joined = string.Join(",", sortedEntries.ToArray());

                byte[] inputBytes = System.Text.Encoding.UTF8.GetBytes(joined);
                byte[] hashBytes = sha256.ComputeHash(inputBytes);

                // Перетворюємо масив байтів у hex-string
                return BitConverter.ToString(hashBytes);
            }
        }
        /// <summary>
        /// Порівнює два словника за хешем, обчисленим методом GetDictionaryHash.
        /// </summary>
        public static bool AreEqualByHash(this IDictionary<string, string> dict1,
                                          IDictionary<string, string> dict2)
        {
            // Якщо кількість ключів відрізняється, одразу повертаємо false
            if (dict1.Count != dict2.Count)
                return false;

            // Обчислюємо хеші для обох словників
            string hash1 = GetDictionaryHash(dict1);
            string hash2 = GetDictionaryHash(dict2);

            // Порівнюємо хеші
            return hash1 == hash2;
        }
    }
}
