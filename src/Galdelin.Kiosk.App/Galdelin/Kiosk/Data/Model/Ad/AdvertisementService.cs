/*
 * Maps the AdvertisementServices table: a service an advertisement is shown for.
 */
namespace Galdelin.Kiosk.Data.Model.Ad;

public class AdvertisementService
{
    public int AdId { get; set; }
    public Advertisement Advertisement { get; set; } = null!;

    public int ServiceId { get; set; }
}
