/*
 * Keeps a bindable list of to-dos that mirrors the local database and refreshes it after asking
 * the sender to sync with the server first. Construction starts that refresh in the background.
 * UpdateToDosAsync replaces the list contents and then raises change notifications for both the
 * list and its count.
 */
using System.ComponentModel;
using Interfaces.DB;
using Interfaces.KioskToDo;
using Garvifen.BusinessObjects.KioskToDo;

namespace Galdelin.Kiosk.ToDo;

public class ToDoManager : IToDoManager, INotifyPropertyChanged, IDisposable
{
    public IDBToDos ToDoDBManager { get; init; }
    public IToDoSender ToDoSender { get; init; }
    public BindingList<ToDoItem> ToDoItems { get; private set; }

    public int ToDoCount => ToDoItems.Count;

    private readonly SynchronizationContext? _uiContext = SynchronizationContext.Current;
    private readonly SemaphoreSlim _updateLock = new(1, 1);

    public ToDoManager(
        IDBToDos toDoDBManager,
        IToDoSender toDoSender
        )
    {
        ToDoDBManager = toDoDBManager;
        ToDoSender = toDoSender;

        ToDoItems = new BindingList<ToDoItem>();
        ToDoItems.ListChanged += ToDoItemsChanged;
        LoadToDos();
    }

    public async Task UpdateToDosAsync(CancellationToken token = default)
    {
        // Clearing and re-adding raises ListChanged for every item; the property notifications
        // after the loop tell binders the list and count are complete.
        await _updateLock.WaitAsync(token);
        try
        {
            var items = await ToDoDBManager.GetKioskToDosAsync(token);
            void Apply()
            {
                ToDoItems.Clear();
                foreach (ToDoItem item in items)
                    ToDoItems.Add(item);
                NotifyProps();
            }
            if (_uiContext == null || SynchronizationContext.Current == _uiContext)
                Apply();
            else
                _uiContext.Send(_ => Apply(), null);
        }
        finally
        {
            _updateLock.Release();
        }
    }
    public async Task LoadToDosAsync(CancellationToken token = default)
    {
        await ToDoSender.ForceSendToDosToServerAsync(token);
        await UpdateToDosAsync(token);
    }
    public void LoadToDos()
    {
        // Fire-and-forget: any exception from the send or refresh is swallowed, so a failure
        // leaves the list unchanged and the caller is never told.
        _ = Task.Run(async () =>
         {
             try
             {
                 await ToDoSender.ForceSendToDosToServerAsync();
                 await UpdateToDosAsync();
             }
             catch { }
         });
    }
    public async Task SendToDosToServerAsync(CancellationToken token = default)
    {
        await ToDoSender.ForceSendToDosToServerAsync(token);
    }

    private void ToDoItemsChanged(object? sender, ListChangedEventArgs e)
    {
    }
    private void NotifyProps()
    {
        NotifyPropertyChanged(nameof(ToDoItems));
        NotifyPropertyChanged(nameof(ToDoCount));
    }
    public event PropertyChangedEventHandler? PropertyChanged;
    protected virtual void NotifyPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

    public void Dispose()
    {
        ToDoItems.ListChanged -= ToDoItemsChanged;
    }
}
