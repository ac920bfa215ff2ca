/*
 * State of a modem's SIM card as its AT+CPIN? reply gives it.
 */
namespace Galdelin.Kiosk.Modules.Connection.Data.WinData;

public enum SimStatus
{
    Ready,
    Missing,
    PinNeeded,
    PukNeeded,
    Pin2Needed,
    Puk2Needed
}
