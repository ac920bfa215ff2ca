/*
 * Holds the kiosk's to-do list as a bindable list with a count and change notifications. It loads,
 * refreshes and sends the list through async calls that each take an optional cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Interfaces.KioskToDo
{
    public interface IToDoManager : System.ComponentModel.INotifyPropertyChanged
    {
        System.ComponentModel.BindingList<Garvifen.BusinessObjects.KioskToDo.ToDoItem> ToDoItems { get; }
        int ToDoCount { get; }

        Task UpdateToDosAsync(CancellationToken token = default);
        Task LoadToDosAsync(CancellationToken token = default);
        Task SendToDosToServerAsync(CancellationToken token = default);
    }
}
