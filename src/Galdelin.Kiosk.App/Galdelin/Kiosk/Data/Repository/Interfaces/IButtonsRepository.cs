/*
 * Contract for reading and changing the menu buttons in the local database. Buttons can be read as
 * a composable query, by one id, by an id array, by service id or all at once; they can also be
 * saved as a list, deleted or removed by id, and listed as ButtonHash entries. Every asynchronous
 * member takes a cancellation token.
 */
using Galdelin.Kiosk.Data.Model.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Garvifen.Common.BusinessObjects;

namespace Galdelin.Kiosk.Data.Repository.Interfaces
{
    public interface IButtonsRepository
    {
        IQueryable<Button> Get();
        /// <summary>
        /// Runs a function the caller supplies against the button query and passes the token
        /// through to it, so the caller decides the filtering and the result type.
        /// </summary>
        Task<TResult> GetAsync<TResult>(Func<IQueryable<Button>, CancellationToken, Task<TResult>> queryAction, CancellationToken token = default);
        Task<Button> GetByIdAsync(int id, CancellationToken cancellationToken);
        Task DeleteAsync(List<int> ids, CancellationToken cancellationToken);
        Task<List<Button>> GetByIdsAsync(int[] ids, CancellationToken cancellationToken);
        Task RemoveAsync(int buttonId, CancellationToken cancellationToken);
        Task RemoveAsync(List<int> buttonIds, CancellationToken cancellationToken);
        Task UpdateAsync(List<Button> buttons, CancellationToken cancellationToken);
        Task<IList<ButtonHash>> GetButtonsHashesAsync(CancellationToken cancellationToken);
        Task<List<Button>> GetAllAsync(CancellationToken cancellationToken);
        Task<Button> GetByServiceIdAsync(int serviceId, CancellationToken cancellationToken);
    }
}
