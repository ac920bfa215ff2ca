/*
 * Values are explicit, so default(RestartType) is RestartOS, value zero.
 */
namespace Galdelin.Kiosk.Interfaces.BarcodeReader.Enums
{
    public enum RestartType
    {
        RestartOS = 0,
        RestartSoftware = 1,
        // Named by the health settings and their callers: restart the application (RestartApplication,
        // Kiosk) or the whole computer (Full).
        RestartApplication = 2,
        Kiosk = 3,
        Full = 4
    }
}
