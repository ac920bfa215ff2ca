/*
 * Stores staff login cards keyed by card hash, along with the secret value used when hashing them.
 * A card's state lives in its own columns: pending and unsent (no ApprovedAt, no TimeSent),
 * pending and sent, or approved. Local registrations are saved as pending, fetched for sending,
 * marked sent, and later replaced by approved cards from a server list. Expired sent cards and a
 * user's surplus cards are deleted. Every write goes through the private UpsertAsync, which can be
 * told to leave an unsent pending card untouched.
 */
using Galdelin.Kiosk.Data.Model;
using Galdelin.Kiosk.Data.Repository.Base;
using Galdelin.Kiosk.Data.Repository.Context.Factory;
using Interfaces.DB;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.Logging;

namespace Galdelin.Kiosk.Data.Repository.Others
{
    public class ServiceCardsRepository : BaseRepository, IDBServiceCardManager
    {
        /// <summary>
        /// Name of the single secret row; both the get and set methods look it up by this name.
        /// </summary>
        private const string PepperSecretName = "ServiceCardPepper";

        private readonly ILogger<ServiceCardsRepository> _logger;

        public ServiceCardsRepository(IKioskDbContextFactory kioskDbContextFactory, ILogger<ServiceCardsRepository> logger) : base(kioskDbContextFactory)
        {
            _logger = logger;
        }

        public async Task<ServiceCardRecord?> FindServiceCardAsync(string cardHash, CancellationToken cancellationToken = default)
        {
            // An empty or null hash returns null without touching the database.
            if (string.IsNullOrEmpty(cardHash))
                return null;

            await using var context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);
            var entity = await context.ServiceCards
                .AsNoTracking()
                .FirstOrDefaultAsync(x => x.CardHash == cardHash, cancellationToken);
            return ToRecord(entity);
        }

        public async Task SavePendingServiceCardAsync(ServiceCardRecord card, CancellationToken cancellationToken = default)
        {
            await using var context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);
            // Passing false lets a fresh local registration overwrite any row with the same hash,
            // even one still waiting to be sent.
            await UpsertAsync(context, card, skipIfUnsentPending: false, cancellationToken);
            await context.SaveChangesAsync(cancellationToken);
        }

        public async Task<IList<ServiceCardRecord>> GetServiceCardsToSendAsync(CancellationToken cancellationToken = default)
        {
            await using var context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);
            // Selects cards that are not approved, not yet sent and have a registration id, oldest
            // RegisteredAt first, so they go out in registration order.
            var entities = await context.ServiceCards
                .AsNoTracking()
                .Where(x => x.ApprovedAt == null && x.TimeSent == null && x.RegistrationId != null)
                .OrderBy(x => x.RegisteredAt)
                .ToListAsync(cancellationToken);
            return entities.Select(ToRecord).ToList();
        }

        public async Task MarkServiceCardSentAsync(string cardHash, string registrationId, CancellationToken cancellationToken = default)
        {
            await using var context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);
            var sentAt = DateTime.UtcNow;
            // Matching on the registration id as well means a card re-registered under a new id
            // while this send was running stays unsent. The UTC time is taken once before the
            // update.
            await context.ServiceCards
                .Where(x => x.CardHash == cardHash && x.RegistrationId == registrationId)
                .ExecuteUpdateAsync(s => s.SetProperty(x => x.TimeSent, sentAt), cancellationToken);
        }

        public async Task ReplaceServiceCardsAsync(IList<ServiceCardRecord> cards, CancellationToken cancellationToken = default)
        {
            // A null list leaves the table as it is, while an empty list still removes every
            // approved card.
            if (cards == null)
                return;

            await using var context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);
            // The bulk delete runs at once inside this transaction and the upserts are written by
            // SaveChanges. The commit makes both visible together, and a failure before it rolls
            // both back when the transaction is disposed.
            await using var transaction = await context.Database.BeginTransactionAsync(cancellationToken);

            // Only approved cards are removed, so pending ones survive. Pending cards that were
            // already sent and share a hash with the list are then overwritten, and unsent ones
            // are skipped.
            await context.ServiceCards
                .Where(x => x.ApprovedAt != null)
                .ExecuteDeleteAsync(cancellationToken);

            foreach (var card in cards)
            {
                await UpsertAsync(context, card, skipIfUnsentPending: true, cancellationToken);
            }

            await context.SaveChangesAsync(cancellationToken);
            await transaction.CommitAsync(cancellationToken);
        }

        public async Task UpsertApprovedServiceCardAsync(ServiceCardRecord card, CancellationToken cancellationToken = default)
        {
            await using var context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);
            // Follows the same skip rule as the bulk replace: an unsent pending card with this
            // hash is left as it is.
            await UpsertAsync(context, card, skipIfUnsentPending: true, cancellationToken);
            await context.SaveChangesAsync(cancellationToken);
        }

        public async Task DeleteExpiredPendingServiceCardsAsync(DateTime registeredBeforeUtc, CancellationToken cancellationToken = default)
        {
            await using var context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);
            // Removes only cards that were sent but never approved and were registered before the
            // cutoff. Unsent pending cards are kept however old they are.
            await context.ServiceCards
                .Where(x => x.ApprovedAt == null && x.TimeSent != null && x.RegisteredAt < registeredBeforeUtc)
                .ExecuteDeleteAsync(cancellationToken);
        }

        public async Task<IList<string>> GetApprovedServiceCardRegistrationIdsAsync(CancellationToken cancellationToken = default)
        {
            await using var context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);
            var ids = await context.ServiceCards
                .AsNoTracking()
                .Where(x => x.ApprovedAt != null)
                .Select(x => x.RegistrationId)
                .ToListAsync(cancellationToken);
            // A null registration id becomes an empty string, so the list has one entry per
            // approved card.
            return ids.Select(x => x ?? string.Empty).ToList();
        }

        public async Task TrimServiceCardsOfUserAsync(int userId, string exceptCardHash, int keepCount, CancellationToken cancellationToken = default)
        {
            // A negative count is treated as zero, which deletes every other card of the user.
            if (keepCount < 0)
                keepCount = 0;

            await using var context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);
            // The excepted card is never counted or deleted. For example, with five other cards
            // and keepCount 2, ordering newest first and skipping two leaves the three oldest
            // hashes for deletion.
            var toDelete = await context.ServiceCards
                .AsNoTracking()
                .Where(x => x.UserId == userId && x.CardHash != exceptCardHash)
                .OrderByDescending(x => x.RegisteredAt)
                .Skip(keepCount)
                .Select(x => x.CardHash)
                .ToListAsync(cancellationToken);

            if (toDelete.Count > 0)
            {
                // The collected hashes are then deleted in a second bulk statement by list
                // membership.
                await context.ServiceCards
                    .Where(x => toDelete.Contains(x.CardHash))
                    .ExecuteDeleteAsync(cancellationToken);
            }
        }

        public async Task<string?> GetServiceCardPepperAsync(CancellationToken cancellationToken = default)
        {
            try
            {
                await using var context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);
                var secret = await context.ServiceCardSecrets
                    .AsNoTracking()
                    .FirstOrDefaultAsync(x => x.Name == PepperSecretName, cancellationToken);
                return secret?.Value;
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                // Any failure other than cancellation is logged and reported as null, the same
                // result as a missing row; cancellation still propagates.
                _logger.LogWarning(
                    "Не вдалося розшифрувати ключ хешування карток входу: {Message}",
                    ex.Message);
                return null;
            }
        }

        public async Task<bool> SetServiceCardPepperAsync(string pepperBase64, CancellationToken cancellationToken = default)
        {
            // An empty value is refused with false before any database access.
            if (string.IsNullOrEmpty(pepperBase64))
                return false;

            try
            {
                await using var context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);
                // This lookup is tracked, so changing the loaded row is written by the SaveChanges
                // below; a missing row is inserted instead.
                var secret = await context.ServiceCardSecrets
                    .FirstOrDefaultAsync(x => x.Name == PepperSecretName, cancellationToken);

                if (secret == null)
                {
                    context.ServiceCardSecrets.Add(new ServiceCardSecret
                    {
                        Name = PepperSecretName,
                        Value = pepperBase64,
                        UpdatedAt = DateTime.UtcNow
                    });
                }
                else
                {
                    secret.Value = pepperBase64;
                    secret.UpdatedAt = DateTime.UtcNow;
                }

                await context.SaveChangesAsync(cancellationToken);
                return true;
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                // Errors other than cancellation are logged and turned into false.
                _logger.LogWarning(
                    "Не вдалося зберегти ключ хешування карток входу: {Message}",
                    ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Adds or updates one card in the caller's context without saving, so the caller must call
        /// SaveChanges. The lookup is tracked, which lets field changes on an existing row be
        /// picked up.
        /// </summary>
        private static async Task UpsertAsync(KioskDbContext context, ServiceCardRecord card,
            bool skipIfUnsentPending, CancellationToken cancellationToken)
        {
            var existing = await context.ServiceCards
                .FirstOrDefaultAsync(x => x.CardHash == card.CardHash, cancellationToken);

            // Не перетираємо записи, що ще очікують відправки на сервері — PIN на бекенду
            // мусить зберегтись із реєстрацією, інакше подальший вхід було б неможливо.
            if (existing != null && skipIfUnsentPending && existing.ApprovedAt == null && existing.TimeSent == null)
                return;

            if (existing == null)
            {
                context.ServiceCards.Add(ToEntity(card));
                return;
            }

            // Every field except CardHash is copied from the record, nulls included, so the stored
            // row ends up matching the record.
            existing.PinHash = card.PinHash;
            existing.PinSalt = card.PinSalt;
            existing.UserId = card.UserId;
            existing.RegisteredAt = card.RegisteredAt;
            existing.ApprovedAt = card.ApprovedAt;
            existing.RegistrationId = card.RegistrationId;
            existing.TimeSent = card.TimeSent;
            existing.IsToken = card.IsToken;
        }

        /// <summary>
        /// ToEntity, ToRecord and the copy in UpsertAsync list the same fields, so a new column
        /// must be added to all three.
        /// </summary>
        private static ServiceCard ToEntity(ServiceCardRecord card)
        {
            return new ServiceCard
            {
                CardHash = card.CardHash,
                PinHash = card.PinHash,
                PinSalt = card.PinSalt,
                UserId = card.UserId,
                RegisteredAt = card.RegisteredAt,
                ApprovedAt = card.ApprovedAt,
                RegistrationId = card.RegistrationId,
                TimeSent = card.TimeSent,
                IsToken = card.IsToken
            };
        }

        private static ServiceCardRecord? ToRecord(ServiceCard? card)
        {
            if (card == null)
                return null;
            return new ServiceCardRecord
            {
                CardHash = card.CardHash,
                PinHash = card.PinHash,
                PinSalt = card.PinSalt,
                UserId = card.UserId,
                RegisteredAt = card.RegisteredAt,
                ApprovedAt = card.ApprovedAt,
                RegistrationId = card.RegistrationId,
                TimeSent = card.TimeSent,
                IsToken = card.IsToken
            };
        }
    }
}
