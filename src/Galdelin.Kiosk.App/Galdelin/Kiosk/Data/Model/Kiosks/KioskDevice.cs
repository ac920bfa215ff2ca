/*
 * Maps the KioskDevices table: one installed device by type, model, serial and description, when
 * it was seen, last used and removed, and when it was reported.
 */
using Galdelin.Kiosk.Data.Enums;
using System.ComponentModel.DataAnnotations;

namespace Galdelin.Kiosk.Data.Model.Kiosks;

public class KioskDevice
{
    [Key]
    public int Id { get; set; }

    public DeviceType Type { get; set; }

    public string? Model { get; set; }

    public string? Serial { get; set; }

    public string? Description { get; set; }

    public string? ExtraParams { get; set; }

    public DateTime TimeOccured { get; set; }

    public DateTime? LastInteractionTime { get; set; }

    public DateTime? TimeRemoved { get; set; }

    public DateTime? SendDate { get; set; }
}
