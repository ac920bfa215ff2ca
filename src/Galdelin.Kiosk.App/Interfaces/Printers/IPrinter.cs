/*
 * A receipt printer as the kiosk drives it: the native printer's commands plus its port, margins,
 * cutting and barcode choices.
 */
namespace Interfaces.Printers
{
    public interface IPrinter : INativePrinter
    {
        bool IsOpen { get; }

        string PortName { get; set; }

        bool CuttAfterPrint { get; set; }

        bool CallPrinterStateChangedEvent { get; set; }

        bool PrinterTextAsImage { get; set; }

        int PrinterMarginLeft { get; set; }

        int PrinterMarginRight { get; set; }

        string BarcodeType { get; set; }
    }
}
