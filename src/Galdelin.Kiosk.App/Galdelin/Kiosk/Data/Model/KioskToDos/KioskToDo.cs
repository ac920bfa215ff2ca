/*
 * Maps the KioskToDos table: a task the processing server gave the service engineer, its period,
 * status, who handled it and when, and when the result was sent.
 */
namespace Galdelin.Kiosk.Data.Model.KioskToDos;

public class KioskToDo
{
    public long Id { get; set; }

    public string Message { get; set; } = null!;

    public DateTime? DateFrom { get; set; }

    public DateTime? DateTo { get; set; }

    public int StatusId { get; set; }

    public long? UserId { get; set; }

    public DateTime? UpdatedAt { get; set; }

    public DateTime? TimeSent { get; set; }
}
