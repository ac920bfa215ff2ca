/*
 * Fetches to-do items matching a GetToDoRequest and sends to-do updates in an UpdateToDosRequest
 * to the server.
 */
using Garvifen.BusinessObjects.KioskApi.Contracts.Requests.ToDo;
using Garvifen.BusinessObjects.KioskToDo;

namespace Galdelin.Kiosk.Interfaces.Network.Clients;

public interface IKioskToDoApiClient
{
    Task<List<KioskToDoItem>> GetKioskToDoItemsAsync(GetToDoRequest request, CancellationToken token = default);
    Task SentToDosAsync(UpdateToDosRequest request, CancellationToken token = default);
} 
