/*
 * Supplies ads by place, optional service id and optional tags, and reports whether any ad
 * matches. It also records clicks, raises AdsChanged, and can reload ads or await ad validation
 * asynchronously.
 */
using Garvifen.BusinessObjects.Ad;

namespace Interfaces;

/// <summary>
/// Интерфейс провайдер данных для показа рекламы
/// </summary>
public interface IAdProvider
{
    /// <summary>
    /// Доступность показа рекламы
    /// </summary>
    bool IsEnabled { get; }

    /// <summary>
    /// Ads changed
    /// </summary>
    event Action AdsChanged;

    /// <summary>
    /// Получить рекламу
    /// </summary>
    /// <param name="place"></param>
    /// <param name="serviceId"></param>
    /// <param name="tags"></param>
    /// <returns></returns>
    AdData Get(AdPlace place, int? serviceId, IReadOnlyCollection<string> tags = null);

    /// <param name="place"></param>
    /// <param name="tags"></param>
    /// <returns></returns>
    bool ContainsAdFor(AdPlace place, int? serviceId, IReadOnlyCollection<string> tags = null);

    /// <summary>
    /// Зарегестрировать клик
    /// </summary>
    /// <param name="ad"></param>
    void RegisterClick(AdData ad);
    
    /// <summary>
    /// Awaitable point for ad validation; the token lets callers cancel the wait.
    /// </summary>
    Task WaitValidationAdAsync(CancellationToken token = default);

    /// <summary>
    /// Reloads ad data asynchronously with an optional cancellation token, like
    /// WaitValidationAdAsync.
    /// </summary>
    Task ReloadAsync(CancellationToken token = default);
}
