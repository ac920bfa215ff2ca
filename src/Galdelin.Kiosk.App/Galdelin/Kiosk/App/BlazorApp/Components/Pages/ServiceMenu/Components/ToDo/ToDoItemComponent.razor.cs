/*
 * Backs a to-do card by turning the item's byte status into a CSS class and a display label for
 * the markup. It passes reject and complete clicks up to the parent through callbacks that carry
 * the item.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Base;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Garvifen.BusinessObjects.KioskToDo;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.ServiceMenu.Components.ToDo;

public partial class ToDoItemComponent : BaseComponent
{
    [Parameter] public ToDoItem Item { get; set;}
    [Parameter] public EventCallback<ToDoItem> OnReject { get; set;}
    [Parameter] public EventCallback<ToDoItem> OnComplete { get; set;}

    /// <summary>
    /// The class is combined with the card's base class. Any status id outside the four known
    /// values falls back to "unknown", and GetStatusName likewise falls back to its own label.
    /// </summary>
    private string GetStatusColor(int statusId) => statusId switch
    {
        (byte)ToDoStatuses.New       => "new",
        (byte)ToDoStatuses.Accepted  => "accepted",
        (byte)ToDoStatuses.Completed => "completed",
        (byte)ToDoStatuses.Rejected  => "rejected",
        _ => "unknown"
    };

    private string GetStatusName(int statusId) => statusId switch
    {
        (byte)ToDoStatuses.New       => "Очікує",
        (byte)ToDoStatuses.Accepted  => "Принято",
        (byte)ToDoStatuses.Rejected  => "Відхилено",
        (byte)ToDoStatuses.Completed => "Виконано",
        _ => "Невідомо"
    };
}
