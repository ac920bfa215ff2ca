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
        // A settings entry that names no printer; the printer search skips it.
        NoPrinter
    }
}
