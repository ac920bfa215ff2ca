/*
 * Values are explicit, so default(RestartType) is RestartOS, value zero.
 */
namespace Galdelin.Kiosk.Interfaces.BarcodeReader.Enums
{
    public enum RestartType
    {
        RestartOS = 0,
        RestartSoftware = 1
    }
}
