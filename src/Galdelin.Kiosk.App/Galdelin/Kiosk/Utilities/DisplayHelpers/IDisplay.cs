/*
 * Screen resolution contract. Calls made through IDisplay use these parameter defaults.
 */
namespace Galdelin.Kiosk.Utilities.DisplayHelpers;

public interface IDisplay
{
    Task SetDisplayResolutionAsync(uint width = 1920, uint height = 1080, uint? bitsPerPel = null, string deviceName = null);
}
