/*
 * Maps the Advertisements table: one advertisement with its period, how many more times it may
 * show, its tags, its media rows and the services it is shown for.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Galdelin.Kiosk.Data.Model.Ad;

public class Advertisement
{
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public int AdId { get; set; }

    public DateTime DateFrom { get; set; }

    public DateTime DateTo { get; set; }

    public long NumberOfShowing { get; set; }

    public bool IsActive { get; set; }

    public string? Tags { get; set; }

    public List<AdvertisementData> Data { get; set; } = new();

    public List<AdvertisementService> Services { get; set; } = new();
}
