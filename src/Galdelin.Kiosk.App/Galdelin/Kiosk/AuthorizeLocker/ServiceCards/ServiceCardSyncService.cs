/*
 * Keeps the local service card list and hashing pepper matching the website and caches single
 * approved cards looked up on demand. A sync first refreshes the pepper, then sends a version of
 * the local approved registration ids, and either keeps the list or replaces it with the website's
 * list. It then removes pending cards older than the unapproved login window. Website replies are
 * turned into local records by one shared conversion, which drops cards without a hash or approval
 * and lowercases hashes.
 */
using Interfaces.DB;
using Galdelin.Kiosk.Integration.Api;
using Garvifen.BusinessObjects.User;
using Microsoft.Extensions.Logging;

namespace Galdelin.Kiosk.AuthorizeLocker.ServiceCards;

/// <summary>
/// Keeps the local list of service cards used for locker login
/// in sync with the website.
///
/// The local list is considered a cache:
///  - The client sends a version of its approved card registrations to the website. The reply is either
///    "nothing changed" or the full actual list - and the local list is replaced with it.
///  - A single card can be looked up on the website; if it is approved there, it is saved locally.
///  - Pending cards older than the unapproved login window are removed.
/// </summary>
public class ServiceCardSyncService
{
    private readonly IDBServiceCardManager _cards;
    private readonly IServiceCardApiClient _api;
    private readonly ILogger<ServiceCardSyncService> _logger;

    /// <summary>
    /// Clock used for the pending card expiry cutoff; it can be replaced so that the cutoff is
    /// fixed.
    /// </summary>
    public Func<DateTime> UtcNow { get; set; } = () => DateTime.UtcNow;

    public ServiceCardSyncService(IDBServiceCardManager cards,
        IServiceCardApiClient api,
        ILogger<ServiceCardSyncService> logger)
    {
        _cards = cards;
        _api = api;
        _logger = logger;
    }

    /// <summary>
    /// Synchronizes the local list with the website. Returns the number of cards in the list,
    /// or -1 if the website did not respond.
    /// </summary>
    public async Task<int> SyncApprovedCardsAsync(CancellationToken cancellationToken = default)
    {
        // Pepper failures are caught and logged inside the refresh, so the list sync still runs
        // when the pepper cannot be fetched.
        await RefreshPepperAsync(cancellationToken);

        // A null id list counts as empty, so an unchanged reply then returns 0.
        var localIds = await _cards.GetApprovedServiceCardRegistrationIdsAsync(cancellationToken) ?? new List<string>();
        var response = await _api.GetCardsAsync(ServiceCardListVersion.Compute(localIds), cancellationToken);
        // On no reply, or a changed reply without cards, the local list is kept and expired
        // pending cards are not removed either.
        if (response == null || (!response.Unchanged && response.Cards == null))
        {
            _logger.LogWarning("Сервер не повернув список карток входу, локальний список не змінено");
            return -1;
        }

        if (response.Unchanged)
        {
            // Even when unchanged, expired pending cards are removed.
            await _cards.DeleteExpiredPendingServiceCardsAsync(UtcNow() - ServiceCardLoginService.UnapprovedLoginWindow, cancellationToken);
            _logger.LogInformation("Список карток входу актуальний");
            return localIds.Count;
        }

        // Cards without a hash or approval time are dropped, so the returned count can be lower
        // than the number of cards the website sent.
        var records = response.Cards!.Select(ToRecord).Where(r => r != null).Select(r => r!).ToList();
        await _cards.ReplaceServiceCardsAsync(records, cancellationToken);
        // The list is replaced first, so cards approved on the website are no longer pending
        // and are not removed by the expiry.
        await _cards.DeleteExpiredPendingServiceCardsAsync(UtcNow() - ServiceCardLoginService.UnapprovedLoginWindow, cancellationToken);
        _logger.LogInformation("Оновлено список карток входу: {Count}", records.Count);
        return records.Count;
    }

    /// <summary>
    /// Synchronizes the hashing pepper with the website. Returns true if the pepper actually changed.
    /// </summary>
    public async Task<bool> RefreshPepperAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            var pepper = await _api.GetPepperAsync(cancellationToken);
            // An empty pepper or one equal to the stored pepper gives false without writing
            // anything.
            if (string.IsNullOrEmpty(pepper) || pepper == await _cards.GetServiceCardPepperAsync(cancellationToken))
                return false;

            // The result is what the local store reports, so a write that changed nothing also
            // gives false.
            var changed = await _cards.SetServiceCardPepperAsync(pepper, cancellationToken);
            if (changed)
                _logger.LogInformation("Оновлено ключ хешування карток входу");
            return changed;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogWarning(ex, "Не вдалося отримати ключ хешування карток входу: {Type}: {Message}", ex.GetType().Name, ex.Message);
            return false;
        }
    }

    /// <summary>
    /// Asks the website whether the card with the given hash is approved. Returns null if the website
    /// does not know the card or did not respond.
    /// If the website knows it - the card record is saved to the local list and returned.
    /// </summary>
    public async Task<ServiceCardRecord?> FindOnServerAsync(string cardHash, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrEmpty(cardHash))
            return null;
        try
        {
            var cards = await _api.LookupAsync(cardHash, cancellationToken);
            // Hashes are compared case-insensitively, and only the first matching entry is used.
            var info = cards?.FirstOrDefault(i => string.Equals(i.CardHash, cardHash, StringComparison.OrdinalIgnoreCase));
            var record = ToRecord(info);
            // Null means the website returned no matching card or the card is not approved, and
            // nothing is saved locally.
            if (record == null)
                return null;
            await _cards.UpsertApprovedServiceCardAsync(record, cancellationToken);
            return record;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogWarning(ex, "Не вдалося запитати картку входу на сервері: {Type}: {Message}", ex.GetType().Name, ex.Message);
            return null;
        }
    }

    /// <summary>
    /// Hashes are lowercased so that stored hashes always share one case, and the send time is set
    /// to the approval time.
    /// </summary>
    private static ServiceCardRecord? ToRecord(ServiceCardInfo? info)
    {
        if (info == null || string.IsNullOrEmpty(info.CardHash) || info.ApprovedAt == null)
            return null;
        return new ServiceCardRecord
        {
            CardHash = info.CardHash.ToLowerInvariant(),
            PinHash = info.PinHash,
            PinSalt = info.PinSalt,
            UserId = info.UserId,
            RegisteredAt = info.RegisteredAt,
            ApprovedAt = info.ApprovedAt,
            RegistrationId = info.RegistrationId,
            TimeSent = info.ApprovedAt,
            IsToken = info.IsToken
        };
    }
}
