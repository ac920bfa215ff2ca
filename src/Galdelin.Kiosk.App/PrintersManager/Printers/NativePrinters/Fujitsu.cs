/*
 * Drives a thermal printer that can sit behind either a serial or a USB transport. The constructor
 * only sets connection defaults. Identify must run first: it picks identity strings from the
 * transport type held in Printer, and Init and PrintBarcode use that same object. ParseAsbResponce
 * turns the first byte of each status reply into ready, cover, error and paper states. It raises
 * change flags and then hands off to the base parser.
 */
using System.Collections.Generic;
using Galdelin.Kiosk.Devices.Printers.PrinterTypes;
using Interfaces.Printers;
using Interfaces.Printers.Enum;
using PrintersManager.PrinterTypes;

namespace PrintersManager.Printers.NativePrinters;

public class Fujitsu : BasePrinter
{
    #region Constructors

    /// <summary>
    /// "Фиктивный" конструктор. Вызывается при динамической инициализации устройств.
    /// Все параметры принтера будут определены после вызова Identify() 
    /// </summary>
    public Fujitsu(string port)
    {
        // The IDs, the single 115200 baud rate and the serial transport are fixed here, so an
        // object built by this constructor takes the serial branch of Identify.
        VendorId = (int)VendorTypes.Fujitsu;
        ProductId = 0x0101;
        PrinterBoundRates = new List<int> { 115200 };

        Printer = new COMPrinter();
        Port = port;
        BottomPadding = 4;
    }

    #endregion

    #region BasePrinter Members

    public override bool Identify()
    {
        switch (Printer)
        {
            case COMPrinter _:
            {
                // The serial branch sends a one-byte query and requires exactly two bytes back; a
                // short read fails identification. Each byte becomes a two-digit lowercase hex
                // field, so a reply of 0x01, 0x2A gives FirmwareVersion "01.2a".
                var asb = new byte[2];
                Printer.SendCommand(new byte[] { 0x17 }, null);
                var bytesRead = Printer.ReadResponse(asb, 0, asb.Length);
                if (bytesRead != asb.Length)
                {
                    return false;
                }

                FirmwareVersion = asb[0].ToString("x2") + "." + asb[1].ToString("x2");

                SerialNumber = "unknown";

                ManufacturerName = "Fujitsu";
                ModelName = "FTP-628MCL354-S";
                break;
            }
            // The USB branch sends nothing and reads no firmware version, so it only sets fixed
            // identity strings. Any other transport type is rejected.
            case IUSBPrinter _:
                FirmwareVersion = "unknown";

                SerialNumber = "unknown";

                ManufacturerName = "Fujitsu";
                ModelName = "FTP-628MCL354-U";
                break;
            default:
                return false;
        }

        return true;
    }


    public override void Init()
    {
        // A USB transport gets the base initialisation. A serial transport gets only this
        // four-byte sequence with a single 0x0A parameter, and the base Init is not called.
        if (Printer is IUSBPrinter)
        {
            base.Init();
            return;
        }

        Printer.SendCommand(new byte[] { 0x1B, 0xCD, 0x01, 0x6A }, new byte[] { 0x0A });
    }

    #endregion

    #region IPrinter Members

    public override byte[] CuttCommand => Interfaces.Printers.PrinterCommands.GS_V_0;

    protected override byte Barcode128Specifier => 0x48;

    /// <summary>
    /// Does nothing unless a transport exists and the last parsed state is Ready.
    /// </summary>
    public override void PrintBarcode(string text)
    {
        if (Printer == null || PrinterState != PrinterState.Ready)
        {
            return;
        }

        // ASCII encoding turns any non-ASCII character into '?'. The data is then prefixed with
        // its own length, so "12345" becomes {5, '1', '2', '3', '4', '5'}. The byte cast wraps, so
        // 256 characters would give a length byte of 0.
        var data = System.Text.Encoding.ASCII.GetBytes(text);
        var barCode = new byte[data.Length + 1];
        var i = 1;
        foreach (var t in data)
        {
            barCode[i] = t;
            i++;
        }

        barCode[0] = (byte)(barCode.Length - 1);

        // Three commands go out in a fixed order, and only the last one carries the
        // length-prefixed data as its parameter.
        Printer.SendCommand(new byte[] { 0x1B, 0x65, 0x02 }, null);
        Printer.SendCommand(new byte[] { 0x1B, 0x68, 0x96 }, null);
        Printer.SendCommand(new byte[] { 0x1B, 0x6B, 0x48 }, barCode);
    }

    public override void ParseAsbResponce(byte[] asb, int? bytesRead = null)
    {
        // The lock keeps concurrent parses from interleaving while they read and write the shared
        // state properties and event flags.
        lock (Locker)
        {
            PrinterState printerState;
            var printerError = ErrorType.NoError;
            var paperState = PaperSensorState.Ok;

            // Only asb[0] is read, so the array needs at least one byte, and bytesRead is ignored.
            // The bits are named from the most significant down: p1 is 0x80 and p8 is 0x01.
            var p1 = ((asb[0] & 0x80) >> 7);
            var p2 = ((asb[0] & 0x40) >> 6);
            var p3 = ((asb[0] & 0x20) >> 5);
            var p4 = ((asb[0] & 0x10) >> 4);
            var p5 = ((asb[0] & 0x8) >> 3);
            var p6 = ((asb[0] & 0x4) >> 2);
            var p7 = ((asb[0] & 0x2) >> 1);
            var p8 = ((asb[0] & 0x1) >> 0);


            // Ready requires p1 set and p3 through p7 clear. For example, 0x80 is Ready, while
            // 0x88 (p5 set) is NotReady with the cover open.
            if (p1 == 1
                && p3 == 0 && p4 == 0 && p5 == 0 && p6 == 0 && p7 == 0)
            {
                printerState = PrinterState.Ready;
            }
            else
            {
                printerState = PrinterState.NotReady;
            }

            var coverState = p5 == 1
                ? CoverState.Open
                : CoverState.Closed;

            // Errors are combined as flags: p4 adds Jam, and both p3 and p6 add FatalError.
            if (p4 == 1)
            {
                printerError |= ErrorType.Jam;
            }
            if (p6 == 1)
            {
                printerError |= ErrorType.FatalError;
            }
            if (p3 == 1)
            {
                printerError |= ErrorType.FatalError;
            }

            if (p7 == 1)
            {
                paperState |= PaperSensorState.NoPaper;
            }

            // Each flag is raised only when the new value differs from the stored one. Errors are
            // flagged only when a new non-NoError value appears. The flags are left for the base
            // ParseAsbResponce, which is called last with null.
            if (PrinterState != printerState || printerState == PrinterState.Unknown)
            {
                CallPrinterStateChangedEvent = true;
            }
            PrinterState = printerState;

            if (CoverState != coverState)
            {
                CallCoverStateChangedEvent = true;
            }
            CoverState = coverState;

            // This parser reads no paper-feed bit, so IsPaperFeed is always cleared and no
            // paper-feed flag is ever raised here.
            IsPaperFeed = false;

            if (ErrorType != printerError
                && printerError != ErrorType.NoError)
            {
                CallErrorEvent = true;
            }
            ErrorType = printerError;

            if (PaperSensorState != paperState)
            {
                CallPaperSensorStateChangedEvent = true;
            }
            PaperSensorState = paperState;

            base.ParseAsbResponce(null);
        }
    }

    #endregion
}
