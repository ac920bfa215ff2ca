/*
 * The service engineers' cards: looking a card up, pending registrations and their sending, the
 * approved cards from the server, and the pepper the card hashes use.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Galdelin.Kiosk.Data.Model;

namespace Interfaces.DB
{
    /// <summary>
    /// All members are async with an optional cancellation token. Lookup, marking and trimming
    /// address a card by its hash string.
    /// </summary>
    public interface IDBServiceCardManager
    {
        /// <summary>
        /// The result is nullable, so callers must handle a hash with no stored card.
        /// </summary>
        Task<ServiceCardRecord?> FindServiceCardAsync(string cardHash, CancellationToken cancellationToken = default);
        Task SavePendingServiceCardAsync(ServiceCardRecord card, CancellationToken cancellationToken = default);
        Task<IList<ServiceCardRecord>> GetServiceCardsToSendAsync(CancellationToken cancellationToken = default);
        /// <summary>
        /// The registration id is passed together with the hash of the card being marked.
        /// </summary>
        Task MarkServiceCardSentAsync(string cardHash, string registrationId, CancellationToken cancellationToken = default);
        /// <summary>
        /// ReplaceServiceCardsAsync takes a whole list of cards, while
        /// UpsertApprovedServiceCardAsync takes a single card.
        /// </summary>
        Task ReplaceServiceCardsAsync(IList<ServiceCardRecord> cards, CancellationToken cancellationToken = default);
        Task UpsertApprovedServiceCardAsync(ServiceCardRecord card, CancellationToken cancellationToken = default);
        /// <summary>
        /// The parameter name marks the cut-off as a UTC time, so callers pass a UTC value.
        /// </summary>
        Task DeleteExpiredPendingServiceCardsAsync(DateTime registeredBeforeUtc, CancellationToken cancellationToken = default);
        Task<IList<string>> GetApprovedServiceCardRegistrationIdsAsync(CancellationToken cancellationToken = default);
        /// <summary>
        /// Takes a user id, a card hash to except and the number of cards to keep.
        /// </summary>
        Task TrimServiceCardsOfUserAsync(int userId, string exceptCardHash, int keepCount, CancellationToken cancellationToken = default);
        /// <summary>
        /// The pepper is read as a nullable string and written as Base64 text. The setter reports
        /// its outcome as a bool.
        /// </summary>
        Task<string?> GetServiceCardPepperAsync(CancellationToken cancellationToken = default);
        Task<bool> SetServiceCardPepperAsync(string pepperBase64, CancellationToken cancellationToken = default);
    }
}
