/*
 * Gives typed, defaulted access to kiosk settings, with each getter offered by string key or by
 * KioskPropertyKeys, in both synchronous and asynchronous forms. The bool, int and string getters
 * have fixed defaults of false, 0 and an empty string. GetNumber works for any IConvertible
 * struct, while the general Get takes a converter from the raw string to T. ClearCache and
 * ClearCacheValue let callers drop cached values entirely or for a single key, in either key form.
 * CacheChanged is a parameterless Action event.
 */
using Galdelin.Kiosk.Data.Enums;

namespace Galdelin.Kiosk.Interfaces.Providers;

/// <summary>
/// Интерфейс доступа к конфигурации
/// </summary>
public interface IKioskPropertyProvider
{
    event Action CacheChanged;

    void ClearCache();

    void ClearCacheValue(string key);

    void ClearCacheValue(KioskPropertyKeys key);

    /// <summary>
    /// The converter turns the stored string into T, and defaultValue is the fallback. customKey is
    /// optional and defaults to null in all four Get and GetAsync overloads.
    /// </summary>
    T Get<T>(string key, T defaultValue, Func<string, T> converter, string customKey = null);

    T Get<T>(KioskPropertyKeys key, T defaultValue, Func<string, T> converter, string customKey = null);

    Task<T> GetAsync<T>(string key, T defaultValue, Func<string, T> converter, string customKey = null, CancellationToken token = default);

    Task<T> GetAsync<T>(KioskPropertyKeys key, T defaultValue, Func<string, T> converter, string customKey = null, CancellationToken token = default);

    bool GetBool(string key, bool defaultValue = false);

    bool GetBool(KioskPropertyKeys key, bool defaultValue = false);

    Task<bool> GetBoolAsync(string key, bool defaultValue = false, CancellationToken token = default);

    Task<bool> GetBoolAsync(KioskPropertyKeys key, bool defaultValue = false, CancellationToken token = default);

    int GetInt(string key, int defaultValue = 0);

    int GetInt(KioskPropertyKeys key, int defaultValue = 0);

    Task<int> GetIntAsync(string key, int defaultValue = 0, CancellationToken token = default);

    Task<int> GetIntAsync(KioskPropertyKeys key, int defaultValue = 0, CancellationToken token = default);

    T GetNumber<T>(string key, T defaultValue) where T : struct, IConvertible;

    T GetNumber<T>(KioskPropertyKeys key, T defaultValue) where T : struct, IConvertible;

    Task<T> GetNumberAsync<T>(string key, T defaultValue, CancellationToken token = default) where T : struct, IConvertible;

    Task<T> GetNumberAsync<T>(KioskPropertyKeys key, T defaultValue, CancellationToken token = default) where T : struct, IConvertible;

    string GetString(string key, string defaultValue = "");

    string GetString(KioskPropertyKeys key, string defaultValue = "");

    Task<string> GetStringAsync(string key, string defaultValue = "", CancellationToken token = default);

    Task<string> GetStringAsync(KioskPropertyKeys key, string defaultValue = "", CancellationToken token = default);
}
