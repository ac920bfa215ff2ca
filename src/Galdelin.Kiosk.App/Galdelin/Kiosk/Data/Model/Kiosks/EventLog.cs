/*
 * Maps the EventLogs table: one kiosk event by source and code, with optional data, the time it
 * occurred and the time it was sent to the server.
 */
using Galdelin.Kiosk.Data.Enums;
using System.ComponentModel.DataAnnotations;

namespace Galdelin.Kiosk.Data.Model.Kiosks;

public class EventLog
{
    [Key]
    public int Id { get; set; }

    public EventSource Source { get; set; }

    public EventCode Type { get; set; }

    public string? BinData { get; set; }

    public DateTime TimeOccured { get; set; }

    public DateTime? SendDate { get; set; }
}
