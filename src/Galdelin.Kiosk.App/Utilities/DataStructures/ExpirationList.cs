/*
 * Holds a list of values that each expire the minutes given to Add (CacheExpirationTimeMinutes
 * unless told) after they are added. Every
 * accessor except GetAll and Clear first drops expired items, so GetValues, Any, Contains and
 * Remove see only live values. Contains and Remove match by Equals on the stored value, and Remove
 * deletes every match.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Utilities.DataStructures
{
    public class ExpirationList<T>
    {
        private readonly List<ExpirationItem<T>> _storage = new List<ExpirationItem<T>>();

        /// <summary>
        /// Returns the internal list itself without a sweep, so it can include expired items, and
        /// any change to it changes this list.
        /// </summary>
        public List<ExpirationItem<T>> GetAll()
        {
            return _storage;
        }

        public List<T> GetValues()
        {
            RemoveExpired();
            return _storage.Select(x => x.Value).ToList();
        }

        public void Add(T value, int expirationTimeMinutes = PersonalAreaConstants.CacheExpirationTimeMinutes)
        {
            RemoveExpired();
            var item = new ExpirationItem<T> { Value = value };
            item.RefreshExpirationTime(expirationTimeMinutes);
            _storage.Add(item);
        }

        public bool Any()
        {
            RemoveExpired();
            return _storage.Any(x => x.IsValid());
        }

        public bool Contains(T item)
        {
            RemoveExpired();
            return _storage.Any(t => EqualityComparer<T>.Default.Equals(t.Value, item));
        }
        public void Clear()
        {
            _storage.Clear();
        }
        public void Remove(T item)
        {
            RemoveExpired();
            _storage.RemoveAll(v => EqualityComparer<T>.Default.Equals(v.Value, item));
        }

        private void RemoveExpired()
        {
            _storage.RemoveAll(x => !x.IsValid());
        }


    }
}
