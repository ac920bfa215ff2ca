/*
 * Maps the KioskLocks table: a lock on a service with a required value, an open date, and close
 * and send dates that stay null until set.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Galdelin.Kiosk.Data.Model.Payments;

[Table("KioskLocks")]
public class KioskLock
{
    [Key]
    public long Id { get; set; }

    public int ServiceId { get; set; }

    public string Value { get; set; } = null!;

    public DateTime OpenDate { get; set; }

    public DateTime? CloseDate { get; set; }

    public DateTime? SendDate { get; set; }
}
