/*
 * Maps the PartialEncashments table: bills taken out of a cassette that stays in place, with who
 * took them and when.
 */
using System.ComponentModel.DataAnnotations;

namespace Galdelin.Kiosk.Data.Model.Encashments;

public class PartialEncashment
{
    [Key]
    public long Id { get; set; }

    public long CassId { get; set; }

    public int? RemovedBy { get; set; }

    public DateTime? TimeRemoved { get; set; }

    public DateTime? TimeRemovedSent { get; set; }
}
