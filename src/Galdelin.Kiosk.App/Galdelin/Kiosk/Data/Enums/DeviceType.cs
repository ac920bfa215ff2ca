/*
 * Identifies kiosk hardware and system components by the codes 1 to 26, with None at 0. Some codes
 * name a general kind of device and others one particular model.
 */
namespace Galdelin.Kiosk.Data.Enums;

public enum DeviceType
{
    None = 0,
    Printer = 1,
    Validator = 2,
    Modem = 3,
    CPU = 4,
    RAM = 5,
    VideoAdapter = 6,
    HDD = 7,
    Motherboard = 8,
    Mac = 9,
    OS = 10,
    Lan = 11,
    Pos = 12,
    NfcReader = 13,
    ETicketReader = 14,
    CVDDispenser = 15,
    CellDispenser = 16,
    SyncotekDispenser = 17,
    AlbericiCoinAcceptor = 18,
    MindeoBarcodeReader = 19,
    BarcodeReader = 20,
    Display = 21,
    DisplaySecond = 22,
    NetRuntimes = 23,

    // Added for the names the callers use that stand for no existing member.
    Ingenico = 24,
    Internet = 25,
    Other = 26,

    // Other names the callers use for the members above.
    CashValidator = Validator,
    PosTerminal = Pos,
    NfcTerminal = NfcReader,
    Hdd = HDD,
    Videocard = VideoAdapter,
    Display_1 = Display,
    Display_2 = DisplaySecond
}
