/*
 * Subsystems that raise events, numbered 1 to 19 with 5 unused. Printer is 1 and Validator is 2,
 * as in DeviceType. ClientSoft, the kiosk's software as a validator driver names it, is Software.
 */
namespace Galdelin.Kiosk.Data.Enums;

public enum EventSource
{
    Printer = 1,
    Validator = 2,
    Modem = 3,
    Player = 4,
    Security = 6,
    Software = 7,
    DataBase = 8,
    Equipment = 9,
    PosTerminal = 10,
    Reader = 11,
    CoinAcceptor = 12,
    Dispenser = 13,
    NFC = 14,
    Config = 15,
    Display = 16,
    BarcodeReader = 17,
    Service = 18,
    Cretificate = 19,
    ClientSoft = Software,
}
