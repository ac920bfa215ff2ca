/*
 * Contract for service groups: reading all groups or only those to show, saving a changed list,
 * and clearing groups; only UpdateAsync requires a token.
 */
using Galdelin.Kiosk.Data.Model.Services;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Galdelin.Kiosk.Data.Repository.Interfaces
{
    public interface IServiceGroupsRepository
    {
        Task<List<ServiceGroup>> GetAsync(CancellationToken token = default);
        Task<List<ServiceGroup>> GetToShowAsync(CancellationToken token = default);
        Task UpdateAsync(List<ServiceGroup> groups, CancellationToken cancellationToken);
        Task ClearGroupsAsync(CancellationToken token = default);
    }
}
