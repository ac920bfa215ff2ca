/*
 * Subsystems that raise events, numbered 1 to 38 with 5 unused. Printer is 1 and Validator is 2,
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

    // Added for the names the callers use that stand for no existing member.
    EsSystem = 20,
    Kiosk = 21,
    SYSTEM = 22,
    GUI = 23,
    Blazor = 24,
    ServiceMenu = 25,
    Skins = 26,
    Operator = 27,
    Administration = 28,
    SendCommand = 29,
    City24KioskServices = 30,
    SystemTaskLowMemory = 31,
    AVPPay = 32,
    CashDevice = 34,
    GenereationCertificateHandler = 35,
    PerformCertificateReregistration = 36,
    Process = 37,
    WEB = 38,

    // Other names the callers use for the members above.
    EsPrinter = Printer,
    CheckPrint = Printer,
    Db = DataBase,
    DatabaseController = DataBase,
    SystemPOS = PosTerminal,
    NfcTerminal = NFC,
    CertificateCheck = Cretificate,
    Advertisement = Player,
    AdvertisementPlayerApp = Player,
    ClientSoft = Software
}
