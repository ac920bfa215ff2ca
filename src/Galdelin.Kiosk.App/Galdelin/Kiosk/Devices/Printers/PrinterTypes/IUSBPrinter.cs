/*
 * Lets a USB printer type carry its vendor and product IDs.
 */
namespace Galdelin.Kiosk.Devices.Printers.PrinterTypes
{
    public interface IUSBPrinter
    {
        int VendorID { get; set; }
        int ProductID { get; set; }
    }
}
