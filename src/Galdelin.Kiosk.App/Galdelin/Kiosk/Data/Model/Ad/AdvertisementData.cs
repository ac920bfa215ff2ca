/*
 * Maps the AdvertisementData table: one media item of an advertisement, where and how long it
 * shows, what a touch on it does, and the multimedia file it plays.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Galdelin.Kiosk.Data.Model.Ad;

public class AdvertisementData
{
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public int AdDataId { get; set; }

    public int AdId { get; set; }
    public Advertisement Advertisement { get; set; } = null!;

    public int AdPlace { get; set; }

    public int AdActionType { get; set; }

    public string? AdActionParams { get; set; }

    public int AdTime { get; set; }

    public int MultimediaId { get; set; }

    public int MultimediaTypeId { get; set; }

    public string? MultimediaCatalog { get; set; }

    public string? MultimediaName { get; set; }

    public string? MultimediaMd5 { get; set; }
}
