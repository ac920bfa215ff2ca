/*
 * Keeps values under string keys, each wrapped in an ExpirationItem that expires after
 * CacheExpirationTimeMinutes. Add stores or overwrites an entry and restarts its timer, but
 * reading never extends it.
 */
using System.Collections.Generic;
using Utilities.ExtensionHelpers;

namespace Utilities.DataStructures
{
    public class ExpirationDictionary<T>
    {
        private readonly Dictionary<string, ExpirationItem<T>> _storage = new Dictionary<string, ExpirationItem<T>>();

        public T Get(string key)
        {
            if (string.IsNullOrEmpty(key))
                return default(T);

            if (!_storage.ContainsKey(key))
                return default(T);

            var item = _storage[key];
            // On reaching an expired entry, the code passes a predicate that selects every expired
            // entry to RemoveWhere before returning default(T). Expired entries under other keys
            // stay until such a read or a Clear.
            if (item.IsValid())
                return item.Value;

            _storage.RemoveWhere(i => !i.Value.IsValid());

            return default(T);
        }

        public void Add(string key, T value)
        {
            if (string.IsNullOrEmpty(key))
                return;

            _storage[key] = new ExpirationItem<T> { Value = value };
        }

        public void Clear()
        {
            _storage.Clear();
        }
    }

    public class PersonalAreaConstants
    {
        /// <summary>
        /// Lifetime in minutes that ExpirationItem applies whenever a value is set.
        /// </summary>
        public const int CacheExpirationTimeMinutes = 10;
    }
}
