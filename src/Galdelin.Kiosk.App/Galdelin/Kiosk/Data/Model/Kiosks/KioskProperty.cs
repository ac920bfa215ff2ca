/*
 * Maps the KioskProperties table: one kiosk property value by its key, with the time it was set.
 */
using System.ComponentModel.DataAnnotations;

namespace Galdelin.Kiosk.Data.Model.Kiosks;

public class KioskProperty
{
    [Key]
    public string Key { get; set; } = null!;

    public string? Value { get; set; }

    public DateTime? TimeStamp { get; set; }
}
