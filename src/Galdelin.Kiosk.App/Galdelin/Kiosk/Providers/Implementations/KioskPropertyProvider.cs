/*
 * Reads terminal configuration values by name through MediatR and converts them to bool, int,
 * string, a caller-converted type or a number, keeping each result in a dictionary for its type.
 * Every public getter first checks its dictionary, then fetches the raw string, then hands it to a
 * Cache helper that applies the default and stores the result. Enum-key overloads only turn the
 * key into its name and forward. ClearCache and ClearCacheValue drop entries so the next read
 * fetches again, and raise CacheChanged afterwards. Get<T> and GetNumber share one dictionary but
 * key it differently.
 */
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Handlers.Objects.Requests.Kiosks;
using Galdelin.Kiosk.Interfaces.Providers;
using Galdelin.Kiosk.Providers.Implementations.Base;
using MediatR;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Galdelin.Kiosk.Providers.Implementations
{
    internal class KioskPropertyProvider : BaseProvider, IKioskPropertyProvider
    {
        private readonly IMediator _mediator;

        public KioskPropertyProvider(
            ILogger<KioskPropertyProvider> logger,
            IServiceProvider serviceProvider,
            IMediator mediator)
            : base(logger, serviceProvider)
        {
            _mediator = mediator;
        }

        /// <summary>
        /// Each dictionary holds converted values for one getter family, keyed by property name. A
        /// cached entry is returned without another request until it is cleared.
        /// </summary>
        private readonly Dictionary<string, bool> _boolCache = new();

        private readonly Dictionary<string, int> _intCache = new();

        private readonly Dictionary<string, string> _stringCache = new();

        /// <summary>
        /// Shared by Get&lt;T&gt;, which keys entries as "name:customKey", and GetNumber, which
        /// keys them by the bare name.
        /// </summary>
        private readonly Dictionary<string, object> _customCache = new();

        /// <summary>
        /// Raised with no arguments after any clear, so subscribers know that values must be read
        /// again.
        /// </summary>
        public event Action CacheChanged;

        /// <summary>
        /// Blocks on the MediatR request, and defaultValue is sent inside it. Only GetString passes
        /// its caller's default here; the other getters send an empty string and apply their
        /// default afterwards.
        /// </summary>
        private string GetRaw(string key, string defaultValue = "")
        {
            return _mediator.Send(
                new GetKioskPropertyByName(key, defaultValue))
                .Result;
        }

        /// <summary>
        /// Async counterpart of GetRaw that hands the token to MediatR's Send.
        /// </summary>
        private Task<string> GetRawAsync(
            string key,
            string defaultValue = "",
            CancellationToken token = default)
        {
            return _mediator.Send(
                new GetKioskPropertyByName(key, defaultValue),
                token);
        }

        private bool CacheBool(
           string key,
           string raw,
           bool defaultValue)
        {
            // Only the exact string "1" is true, so "true", "0" or "yes" all give false, and null
            // or blank text gives the default. Either outcome is cached.
            bool result =
                string.IsNullOrWhiteSpace(raw)
                ? defaultValue
                : raw == "1";

            _boolCache[key] = result;
            return result;
        }

        private int CacheInt(
            string key,
            string raw,
            int defaultValue)
        {
            // Null, unparsable or out-of-range text gives the default, and that default is cached
            // too. For example, "12a" or "99999999999" both yield defaultValue.
            int result =
                int.TryParse(raw, out int value)
                ? value
                : defaultValue;

            _intCache[key] = result;
            return result;
        }

        private string CacheString(
            string key,
            string raw,
            string defaultValue)
        {
            // Whitespace-only text counts as missing, so "  " yields the default.
            string result =
                string.IsNullOrWhiteSpace(raw)
                ? defaultValue
                : raw;

            _stringCache[key] = result;
            return result;
        }

        private T CacheCustom<T>(
            string key,
            string raw,
            T defaultValue,
            Func<string, T> converter)
        {
            // The converter runs only on non-blank text. If it throws, the exception propagates
            // and nothing is cached.
            T result =
                string.IsNullOrWhiteSpace(raw)
                ? defaultValue
                : converter(raw);

            _customCache[key] = result;
            return result;
        }

        private T CacheNumber<T>(
            string key,
            string raw,
            T defaultValue)
            where T : struct, IConvertible
        {
            // Unlike the other helpers, a blank value returns the default without caching it, so
            // each later call fetches again.
            if (string.IsNullOrWhiteSpace(raw))
                return defaultValue;

            try
            {
                // Convert.ChangeType parses with the current culture. Any failure, such as "abc"
                // for int, returns the default without caching it.
                T value =
                    (T)Convert.ChangeType(raw, typeof(T));

                _customCache[key] = value;

                return value;
            }
            catch
            {
                return defaultValue;
            }
        }

        public bool GetBool(string key, bool defaultValue = false)
        {
            // A cache hit returns at once, even when this call passes a different defaultValue
            // than the first one did.
            if (_boolCache.TryGetValue(key, out bool cached))
                return cached;

            // Fetched with an empty default, so the caller's default is applied only by CacheBool.
            string raw = GetRaw(key);

            return CacheBool(key, raw, defaultValue);
        }

        public async Task<bool> GetBoolAsync(
            string key,
            bool defaultValue = false,
            CancellationToken token = default)
        {
            if (_boolCache.TryGetValue(key, out bool cached))
                return cached;

            var raw =
                await GetRawAsync(key, token: token);

            // Uses the same conversion and cache as the synchronous GetBool, so both share one
            // entry per key.
            return CacheBool(
                key,
                raw,
                defaultValue);
        }

        public bool GetBool(
            KioskPropertyKeys key,
            bool defaultValue = false)
        {
            // The enum key is reduced to its name, so GetBool(X) and GetBool("X") share a cache
            // entry.
            return GetBool(key.ToString(), defaultValue);
        }

        public Task<bool> GetBoolAsync(
            KioskPropertyKeys key,
            bool defaultValue = false,
            CancellationToken token = default)
        {
            return GetBoolAsync(
                key.ToString(),
                defaultValue,
                token);
        }

        public int GetInt(string key, int defaultValue = 0)
        {
            if (_intCache.TryGetValue(key, out int cached))
                return cached;

            var raw = GetRaw(key);

            // For example, raw "30" caches and returns 30, while raw "" caches and returns
            // defaultValue.
            return CacheInt(key, raw, defaultValue);
        }

        public async Task<int> GetIntAsync(
            string key,
            int defaultValue = 0,
            CancellationToken token = default)
        {
            if (_intCache.TryGetValue(key, out int cached))
                return cached;

            var raw =
                await GetRawAsync(key, token: token);

            return CacheInt(
                key,
                raw,
                defaultValue);
        }

        public int GetInt(
            KioskPropertyKeys key,
            int defaultValue = 0)
        {
            return GetInt(key.ToString(), defaultValue);
        }

        public Task<int> GetIntAsync(
            KioskPropertyKeys key,
            int defaultValue = 0,
            CancellationToken token = default)
        {
            return GetIntAsync(
                key.ToString(),
                defaultValue,
                token);
        }

        public string GetString(string key, string defaultValue = "")
        {
            if (_stringCache.TryGetValue(key, out string cached))
                return cached;

            // Here the caller's default goes into the request as well as into CacheString.
            var raw = GetRaw(key, defaultValue);

            return CacheString(
                key,
                raw,
                defaultValue);
        }

        public async Task<string> GetStringAsync(
            string key,
            string defaultValue = "",
            CancellationToken token = default)
        {
            if (_stringCache.TryGetValue(key, out string cached))
                return cached;

            var raw =
                await GetRawAsync(
                    key,
                    defaultValue,
                    token);

            return CacheString(
                key,
                raw,
                defaultValue);
        }

        public string GetString(
            KioskPropertyKeys key,
            string defaultValue = "")
        {
            return GetString(key.ToString(), defaultValue);
        }

        public Task<string> GetStringAsync(
            KioskPropertyKeys key,
            string defaultValue = "",
            CancellationToken token = default)
        {
            return GetStringAsync(
                key.ToString(),
                defaultValue,
                token);
        }

        public T Get<T>(
            string key,
            T defaultValue,
            Func<string, T> converter,
            string customKey = null)
        {
            // For key "A", a null customKey gives "A:" and customKey "x" gives "A:x". Different
            // converters for one property need distinct customKeys to get separate entries.
            string cacheKey =
                key + ":" + customKey;

            if (_customCache.TryGetValue(
                    cacheKey,
                    out object cached))
            {
                // The cast expects the entry to have been stored with the same T by an earlier
                // call that used this cache key.
                return (T)cached;
            }

            var raw = GetRaw(key);

            return CacheCustom(
                cacheKey,
                raw,
                defaultValue,
                converter);
        }

        public async Task<T> GetAsync<T>(
            string key,
            T defaultValue,
            Func<string, T> converter,
            string customKey = null,
            CancellationToken token = default)
        {
            string cacheKey =
                key + ":" + customKey;

            if (_customCache.TryGetValue(
                    cacheKey,
                    out object cached))
            {
                return (T)cached;
            }

            var raw =
                await GetRawAsync(key, token: token);

            return CacheCustom(
                cacheKey,
                raw,
                defaultValue,
                converter);
        }

        public T Get<T>(
            KioskPropertyKeys key,
            T defaultValue,
            Func<string, T> converter,
            string customKey = null)
        {
            return Get(
                key.ToString(),
                defaultValue,
                converter,
                customKey);
        }

        public Task<T> GetAsync<T>(
            KioskPropertyKeys key,
            T defaultValue,
            Func<string, T> converter,
            string customKey = null,
            CancellationToken token = default)
        {
            return GetAsync(
                key.ToString(),
                defaultValue,
                converter,
                customKey,
                token);
        }

        public T GetNumber<T>(
            string key,
            T defaultValue)
            where T : struct, IConvertible
        {
            // Looks up the bare key in the same dictionary Get<T> uses, so a cached number sits
            // under "A" while Get<T> entries sit under "A:...".
            if (_customCache.TryGetValue(
                    key,
                    out object cached))
            {
                return (T)cached;
            }

            var raw = GetRaw(key);

            return CacheNumber(
                key,
                raw,
                defaultValue);
        }

        public async Task<T> GetNumberAsync<T>(
            string key,
            T defaultValue,
            CancellationToken token = default)
            where T : struct, IConvertible
        {
            if (_customCache.TryGetValue(
                    key,
                    out object cached))
            {
                return (T)cached;
            }

            var raw =
                await GetRawAsync(
                    key,
                    token: token);

            return CacheNumber(
                key,
                raw,
                defaultValue);
        }

        public T GetNumber<T>(
            KioskPropertyKeys key,
            T defaultValue)
            where T : struct, IConvertible
        {
            return GetNumber(
                key.ToString(),
                defaultValue);
        }

        public Task<T> GetNumberAsync<T>(
            KioskPropertyKeys key,
            T defaultValue,
            CancellationToken token = default)
            where T : struct, IConvertible
        {
            return GetNumberAsync(
                key.ToString(),
                defaultValue,
                token);
        }

        public void ClearCache()
        {
            // All four dictionaries are emptied before notifying, so handlers that read again get
            // fresh values.
            _boolCache.Clear();
            _intCache.Clear();
            _stringCache.Clear();
            _customCache.Clear();

            OnCacheChanged();
        }

        public void ClearCacheValue(string key)
        {
            _boolCache.Remove(key);
            _intCache.Remove(key);
            _stringCache.Remove(key);
            // Removes the bare key used by GetNumber; the loop below removes the "key:" entries
            // used by Get<T>.
            _customCache.Remove(key);

            string customKeyPrefix =
                key + ":";

            // Keys are copied into a list first because removing from a Dictionary while
            // enumerating its Keys throws. For example, ClearCacheValue("A") removes "A", "A:" and
            // "A:x" but not "AB:".
            var keysToRemove =
                _customCache.Keys
                    .Where(x =>
                        x.StartsWith(
                            customKeyPrefix,
                            StringComparison.Ordinal))
                    .ToList();

            foreach (var item in keysToRemove)
            {
                _customCache.Remove(item);
            }

            // Raised even when no entry existed.
            OnCacheChanged();
        }

        public void ClearCacheValue(
            KioskPropertyKeys key)
        {
            ClearCacheValue(key.ToString());
        }

        private void OnCacheChanged()
        {
            // Nothing happens when there are no subscribers.
            CacheChanged?.Invoke();
        }
    }
}
