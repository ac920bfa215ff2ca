/*
 * Request carrying a list of ShortKioskToDoItem entries to update.
 */
using Garvifen.BusinessObjects.KioskToDo;

namespace Garvifen.BusinessObjects.KioskApi.Contracts.Requests.ToDo;

public class UpdateToDosRequest
{
    public List<ShortKioskToDoItem> Items { get; set; }
}
