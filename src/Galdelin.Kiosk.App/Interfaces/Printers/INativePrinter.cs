/*
 * Printer driven by commands over a port. It adds barcodes, QR codes, SkiaSharp images, margins, a
 * cut-after-print flag and an option to render text as an image.
 */
using SkiaSharp;

namespace Interfaces.Printers
{
    public interface INativePrinter : IBasePrinter
    {
        bool IsOpen { get; }
        string PortName { get; set; }
        bool CuttAfterPrint { get; set; }

        void ResetPrintParams();
        void PrintBarcode(string text);
        void PrintBarcodeTypeC(string text);
        void PrintImage(SKBitmap image);
        void PrintQrCode(string text);
        
        bool PrinterTextAsImage { get; set; }

        string BarcodeType { get; set; }

        int PrinterMarginLeft { get; set; }
        int PrinterMarginRight { get; set; }
    }
}
