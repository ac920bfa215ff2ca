/*
 * Maps the KioskConfigSettings table: a changed connection setting with its value, who changed it
 * and when, kept until it is sent.
 */
using System.ComponentModel.DataAnnotations;

namespace Galdelin.Kiosk.Data.Model.Kiosks;

public class KioskConfigSetting
{
    [Key]
    public int Id { get; set; }

    public string SettingName { get; set; } = null!;

    public string? SettingValue { get; set; }

    public DateTime ChangeDate { get; set; }

    public int? UserId { get; set; }

    public DateTime? SentDate { get; set; }
}
