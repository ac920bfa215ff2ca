/*
 * Extends IDBServices with service lookups: short records by id, a count, services matched by page
 * parameter names, and fixed special services such as the universal and cash-desk ones. It also
 * gives the chain of button ids going up from a button, singly or in a batch, and refreshes group
 * visibility.
 */
using Galdelin.Kiosk.Data.Model.Services;
using Galdelin.Kiosk.Interfaces.DB;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Galdelin.Kiosk.Data.Repository.Interfaces
{
    public interface IServicesRepository : IDBServices
    {
        Task<List<Service>> GetShortByIdsAsync(IEnumerable<int> serviceIds, CancellationToken cancellationToken = default);
        Task<int> GetCountAsync(CancellationToken cancellationToken);
        /// <summary>
        /// Only paramNames is required; the button-id list, pay method id and payout flag default
        /// to null, zero and false.
        /// </summary>
        Task<IEnumerable<Service>> GetServicesByPageParamName(List<string> paramNames, List<string> selectButtonIdIfServiceEntryPageIsNot = null, int payMethodId = 0, bool includePayoutService = false, CancellationToken token = default);
        Task UpdateGroupsVisibilityAsync(CancellationToken cancellationToken);
        Task<IEnumerable<int>> GetButtonIdsLevelsUpAsync(int buttonId, CancellationToken token = default);
        /// <summary>
        /// Batch form of GetButtonIdsLevelsUpAsync for many button ids in one call, giving a
        /// dictionary from int keys to id lists.
        /// </summary>
        Task<Dictionary<int, List<int>>> GetButtonIdsLevelsUpBatchAsync(IEnumerable<int> buttonIds, CancellationToken token = default);
        Task<Service> GetDefaultDefaultCardReplenishmentServiceAsync(int withoutPayMethod = 0, CancellationToken token = default);
        Task<Service> GetUniversalServiceAsync(CancellationToken token = default);
        Task<Service> GetArmyAssistanceServiceAsync(CancellationToken token = default);
        Task<Service> GetCashDeskServiceAsync(CancellationToken token = default);
    }
}
