/*
 * Maps the KioskTraffics table: the network traffic counted in one period, kept until it is sent.
 */
using System.ComponentModel.DataAnnotations;

namespace Galdelin.Kiosk.Data.Model.Kiosks;

public class KioskTraffic
{
    [Key]
    public long Id { get; set; }

    public DateTime Period { get; set; }

    public long Value { get; set; }

    public DateTime? TimeSent { get; set; }
}
