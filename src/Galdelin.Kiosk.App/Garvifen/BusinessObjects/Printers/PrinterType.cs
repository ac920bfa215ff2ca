/*
 * Printer models or drivers a terminal may use; Unknown is zero, so an unset value reads as
 * Unknown.
 */
namespace Garvifen.BusinessObjects.Printers
{
    public enum PrinterType
    {
        Unknown,
        FlowPrinter,
        Citizen,
        Custom,
        Fujitsu,
        FujitsuDriver,
        Hwasung,
        Epson,
        Star,
        Swecoin,
        Unisystem,
        Winspu,
        WindowsPrinter,
        Seika,
        Eclipse,
        Zebra,

        // Added for the names the callers use that stand for no existing member.
        Alpha4T = 16,
        PapirusKube2 = 17,
        PapirusError = 18,

        // Other names the callers use for the members above.
        NoPrinter = Unknown,
        Windows = WindowsPrinter
    }
}
