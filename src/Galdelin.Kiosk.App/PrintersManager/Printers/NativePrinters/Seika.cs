/*
 * Drives a printer that renders text as images and has no status decoding. ParseAsbResponce is
 * empty, so the state changes only through Init, which marks the printer Ready without sending
 * anything. Identify sets fixed names and always succeeds.
 */
using System;
using System.Collections.Generic;
using System.Text;
using PrintersManager.Printers.Other;

using Interfaces.Printers;
using Interfaces.Printers.Enum;
using Printers = PrintersManager.Printers;

namespace PrintersManager.Printers.NativePrinters;

public class Seika : Printers.BasePrinter
{
    #region Constructors

    public Seika(string port)
    {
        VendorId = (int)VendorTypes.Seika;
        ProductId = 0x4321;

        Port = port;
        BottomPadding = 4;

        PrinterTextAsImage = true;
        PrinterBoundRates = new List<int> { 38400 };
        // GetEncoding(866) throws on .NET unless a code pages encoding provider has been
        // registered beforehand.
        Encoding = DefaultEncoding = Encoding.GetEncoding(866);
    }
    #endregion

    public void Open()
    {
        Open(false);
    }

    public override void Init()
    {
        RefreshPrinterState(PrinterState.Ready);
    }

    public override void PrintBarcode(string text)
    {
        if (Printer == null || PrinterState != PrinterState.Ready)
        {
            return;
        }

        // The text is converted from UTF-16 to Encoding. GS_k_m_n is then followed by one byte
        // holding the converted length, so "ABC" sends GS_k_m_n, 3 and then the three data bytes
        // as the parameter.
        Encoding encoding = Encoding.Unicode;
        byte[] bytes = encoding.GetBytes(text);
        byte[] bytesEnc = Encoding.Convert(encoding, Encoding, bytes);

        byte[] bytesAll = new byte[PrinterCommands.GS_k_m_n.Length + 1];
        
        PrinterCommands.GS_k_m_n.CopyTo(bytesAll, 0);
        
        bytesAll[PrinterCommands.GS_k_m_n.Length] = (byte)bytesEnc.Length;

        Printer.SendCommand(bytesAll, bytesEnc);
    }

    /// <summary>
    /// Status replies are ignored, so no state-change events come from this printer.
    /// </summary>
    public override void ParseAsbResponce(byte[] asb, int? bytesRead = null)  { }

    #region Navigation
    public override bool Identify()
    {
        try
        {
            ManufacturerName = "Seika";
            ModelName = "ipi 3-1120E";

            return true;
        }
        catch (PrinterException)
        {
            return false;
        }
    }
    #endregion
}
