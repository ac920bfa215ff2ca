/*
 * Chooses how CashDeskSettings connects: 0 for a serial COM port, the default for a new field, and
 * 1 for TCP.
 */
namespace Galdelin.Kiosk.Modules.SettingsConfig.Sections
{
    public enum CashDeskConnectionType
    {
        ComPort = 0,
        Tcp = 1
    }
}
