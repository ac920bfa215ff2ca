/*
 * Reads and writes kiosk settings kept as string values, addressed either by a KioskPropertyKeys
 * value or by a raw string name. Every single-setting read and write comes in both a synchronous
 * and an asynchronous form. Writes can optionally stamp an update time, and
 * UpdateKioskPropertyTimeStampAsync can set that stamp alone for a named key, with the time itself
 * optional. UpdateAsync applies a whole dictionary of name/value pairs at once. The remaining
 * members answer questions about the stored set and return the cash collector.
 */
using Galdelin.Kiosk.Data.Enums;

namespace Galdelin.Kiosk.Interfaces.DB;

/// <summary>
/// Values come back as plain strings, so callers parse them themselves; IKioskPropertyProvider
/// exposes typed reads with defaults over the same two key forms.
/// </summary>
public interface IDBKioskProperties
{
    /// <summary>
    /// Answers whether cash collection may run without a cassette; compare the
    /// encashWithoutCassette flag taken by IEncashmentManager.PerformEncashmentAsync.
    /// </summary>
    Task<bool> CanBeEncashedWithoutCassetteAsync(CancellationToken cancellationToken);
    
    /// <summary>
    /// Checks presence by string name only; there is no KioskPropertyKeys overload, so enum-keyed
    /// callers must supply the name.
    /// </summary>
    Task<bool> ContainsKeyAsync(string key, CancellationToken cancellationToken);

    /// <summary>
    /// Returns the number of stored settings; the token is required here, unlike in the update
    /// methods, where it defaults.
    /// </summary>
    Task<int> GetCountAsync(CancellationToken cancellationToken);

    /// <summary>
    /// Returns a Collector; unlike the property getters, this has no synchronous twin and the token
    /// is mandatory.
    /// </summary>
    Task<Collector> GetKioskCollectorAsync(CancellationToken cancellationToken);
    /// <summary>
    /// Получить параметр киоска по типу
    /// </summary>
    /// <param name="key">тип параметра параметра</param>
    /// <returns></returns>
    string GetKioskProperty(KioskPropertyKeys key);
    /// <summary>
    /// Получить параметр киоска по имени
    /// </summary>
    /// <param name="name">название параметра</param>
    /// <returns></returns>
    string GetKioskProperty(string name);
    /// <summary>
    /// Асинхронно получить параметр киоска по типу
    /// </summary>
    /// <param name="key">тип параметра параметра</param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    Task<string> GetKioskPropertyAsync(KioskPropertyKeys key, CancellationToken cancellationToken);
    /// <summary>
    /// Асинхронно получить параметр киоска по имени
    /// </summary>
    /// <param name="name">название параметра</param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    Task<string> GetKioskPropertyAsync(string name, CancellationToken cancellationToken);

    /// <summary>
    /// Асинхронно обновить настройки киоска
    /// </summary>
    /// <param name="properties">Новые настройки киоска</param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    Task UpdateAsync(IDictionary<string, string> properties, CancellationToken cancellationToken);
    
    /// <summary>
    /// Обновить свойство киоска
    /// </summary>
    /// <param name="key">Тип параметра параметра</param>
    /// <param name="value">Значение</param>
    /// <param name="setTimeStamp">Установить временую метку</param>
    void UpdateKioskProperty(KioskPropertyKeys key, string value, bool setTimeStamp = false);
    
    /// <summary>
    /// Обновить параметр киоска
    /// </summary>
    /// <param name="key">Название параметра</param>
    /// <param name="value">Значение</param>
    /// <param name="setTimeStamp">Установить временую метку обновления данных</param>
    void UpdateKioskProperty(string key, string value, bool setTimeStamp = false);

    /// <summary>
    /// Обновить свойство киоска
    /// </summary>
    /// <param name="key">Тип параметра параметра</param>
    /// <param name="value">Значение</param>
    /// <param name="setTimeStamp">Установить временую метку</param>
    /// <param name="cancellationToken"></param>
    Task UpdateKioskPropertyAsync(KioskPropertyKeys key, string value, bool setTimeStamp = false, 
        CancellationToken cancellationToken = default);
    
    /// <summary>
    /// Обновить параметр киоска
    /// </summary>
    /// <param name="key">Название параметра</param>
    /// <param name="value">Значение</param>
    /// <param name="setTimeStamp">Установить временую метку обновления данных</param>
    /// <param name="cancellationToken"></param>
    Task UpdateKioskPropertyAsync(string key, string value, bool setTimeStamp = false, 
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Обновить время загрузки настройки киоска
    /// </summary>
    /// <param name="key">Имя настройка</param>
    /// <param name="timeStamp">Время</param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    Task UpdateKioskPropertyTimeStampAsync(string key, DateTime? timeStamp = null, CancellationToken cancellationToken = default);
}
