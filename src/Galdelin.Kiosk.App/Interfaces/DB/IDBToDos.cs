/*
 * The kiosk's to-do list: the items received from the server, their updates by the service
 * engineer, and the changes still to send.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Garvifen.BusinessObjects.KioskToDo;

namespace Interfaces.DB
{
    public interface IDBToDos
    {
        Task<List<long>> GetActiveKioskToDoIdsAsync(CancellationToken token = default);
        Task<List<ToDoItem>> GetKioskToDosAsync(CancellationToken token = default);
        Task<List<ShortKioskToDoItem>> GetToDosToSendAsync(CancellationToken token = default);
        Task MarkKioskToDoAsSentAsync(long toDoId, CancellationToken token = default);
        Task UpdateKioskToDoAsync(ToDoItem toDo, CancellationToken token = default);
        Task UpsertKioskToDoAsync(KioskToDoItem toDo, CancellationToken token = default);
    }
}
