/*
 * One to-do of the kiosk's list as the service menu shows it: the server's task id, its message
 * and period, its status (a ToDoStatuses value), the engineer who answered it and when it was sent.
 */
namespace Garvifen.BusinessObjects.KioskToDo;

public class ToDoItem
{
    public long ToDoId { get; set; }
    public string Message { get; set; } = null!;
    public DateTime? DateFrom { get; set; }
    public DateTime? DateTo { get; set; }
    public int ToDoStatusId { get; set; }
    public long? UserId { get; set; }
    public DateTime? TimeSent { get; set; }
}
