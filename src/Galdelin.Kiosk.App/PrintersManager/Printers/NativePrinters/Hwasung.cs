/*
 * Drives a serial-only printer. It maps the font commands to its own command set, sends a barcode
 * as three commands and decodes one-byte status replies. Identify accepts the port only if a
 * single status byte comes back with its two top bits clear. ParseAsbResponce decodes the last
 * received byte under Locker, updates the shared state properties and sets change flags before
 * calling the base parser. SetDefaultPrintParams selects character set 1 before delegating to the
 * base defaults.
 */
using System.Collections.Generic;
using Interfaces.Printers;
using Interfaces.Printers.Enum;

namespace PrintersManager.Printers.NativePrinters;

public class Hwasung : Printers.BasePrinter
{
    #region Constructors

    /// <summary>
    /// "Фиктивный" конструктор. Вызывается при динамической инициализации устройств.
    /// Все параметры принтера будут определены после вызова Identify() 
    /// </summary>
    public Hwasung(string port)
    {
        // Two baud rates are listed, in this order. The transport is always serial.
        PrinterBoundRates = new List<int> { 57600, 9600 };

        Printer = new PrinterTypes.COMPrinter();
        Port = port;
        BottomPadding = 8;

        // Each FontSettings command is replaced with the matching PrinterCommands constant, so
        // font changes made through FontSettings go out in this printer's command form.
        FontSettings.AlignTypeCommand = PrinterCommands.ESC_a_n;
        FontSettings.BoldCommand = PrinterCommands.ESC_E_n;
        FontSettings.UnderlineCommand = PrinterCommands.ESC_DASH_n;
        FontSettings.CharSpacingCommand = PrinterCommands.ESC_SP_n;
        FontSettings.FontCommand = PrinterCommands.ESC_M_n;
        FontSettings.RotationCommand = PrinterCommands.ESC_T_n;
        FontSettings.InvertingCommand = PrinterCommands.ESC_BRACE_n;

        FontSettings.CharSetCommand = PrinterCommands.ESC_R_n;
    }

    #endregion

    #region IPrinter Members

    public override byte[] CuttCommand => PrinterCommands.GS_V_0;

    /// <summary>
    /// Status replies are requested with GS_a_n_1.
    /// </summary>
    public override byte[] AsbCommand => PrinterCommands.GS_a_n_1;

    protected override byte Barcode128Specifier => 0x07;

    public override void PrintBarcode(string text)
    {
        if (Printer == null || PrinterState != PrinterState.Ready)
        {
            return;
        }

        // Two fixed setup commands are sent first. The ASCII text is then sent with a single 0x00
        // byte as its parameter.
        Printer.SendCommand(new byte[] { 0x1D, 0x77, 0x03 }, null);
        Printer.SendCommand(new byte[] { 0x1D, 0x6B, 0x04 }, null);
        Printer.SendCommand(System.Text.Encoding.ASCII.GetBytes(text), new byte[1]);
    }

    public override void ParseAsbResponce(byte[] asb, int? bytesRead)
    {
        // A null count means there is nothing to decode, and the method returns before taking the
        // lock.
        if (!bytesRead.HasValue)
        {
            return;
        }

        lock (Locker)
        {
            // Every pass decodes the same byte, asb[bytesRead - 1]. After the first pass the
            // values no longer differ, so no further flags are raised, and a count of 0 decodes
            // nothing.
            for (var i = 0; i < bytesRead; i++)
            {
                // A byte with 0x40 or 0x80 set is skipped entirely and leaves all state unchanged.
                // Identify applies the same test.
                if ((asb[bytesRead.Value - 1] & 64) == 0 && (asb[bytesRead.Value - 1] & 128) == 0)
                {
                    var printerState = PrinterState;
                    var printerError = ErrorType.NoError;
                    var paperState = PaperSensorState.Ok;
                    var coverState = CoverState;
                    var isPaperFeed = false;

                    // Only 0x00 or 0x08 count as Ready, so near-end paper alone (0x08) still
                    // allows printing. For example, 0x09 gives NotReady with both NearEnd and
                    // NoPaper.
                    printerState = asb[bytesRead.Value - 1] == 0x08 || asb[bytesRead.Value - 1] == 0x00 ? PrinterState.Ready : PrinterState.NotReady;

                    coverState = (asb[bytesRead.Value - 1] & 0x02) != 0 ? CoverState.Open : CoverState.Closed;

                    // Bit 0x10 marks paper feed, 0x20 a jam and 0x04 a fatal error. Errors and
                    // paper states are combined as flags.
                    if ((asb[bytesRead.Value - 1] & 0x10) != 0)
                    {
                        isPaperFeed = true;
                    }

                    if ((asb[bytesRead.Value - 1] & 0x20) != 0)
                    {
                        printerError |= ErrorType.Jam;
                    }

                    if ((asb[bytesRead.Value - 1] & 0x04) != 0)
                    {
                        printerError |= ErrorType.FatalError;
                    }

                    if ((asb[bytesRead.Value - 1] & 0x08) != 0)
                    {
                        paperState |= PaperSensorState.NearEnd;
                    }

                    if ((asb[bytesRead.Value - 1] & 0x01) != 0)
                    {
                        paperState |= PaperSensorState.NoPaper;
                    }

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

                    // The paper-feed flag is raised only on the change from false to true, not
                    // when feeding stops.
                    if (IsPaperFeed != isPaperFeed && isPaperFeed)
                    {
                        CallPaperFeedEvent = true;
                    }
                    IsPaperFeed = isPaperFeed;

                    // A return to NoError updates ErrorType but raises no error flag.
                    if (ErrorType != printerError && printerError != ErrorType.NoError)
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
        }
    }

    #endregion

    #region Navigation

    public override bool Identify()
    {
        if (Printer == null)
        {
            return false;
        }

        byte[] asb = new byte[1];
        // The status request must yield exactly one byte with bits 0x40 and 0x80 clear, or the
        // port is not treated as this printer.
        Printer.SendCommand(PrinterCommands.GS_r_n, new byte[] { 0x01 });
        var bytesRead = Printer.ReadResponse(asb, 0, asb.Length);
        if (bytesRead != asb.Length || (asb[0] & 64) != 0 || (asb[0] & 128) != 0)
        {
            return false;
        }

        // The reply carries nothing beyond the check, so firmware and serial are fixed to
        // "unknown".
        FirmwareVersion = "unknown";

        ModelName = "HMK-080";
        SerialNumber = "unknown";

        ManufacturerName = "Hwasung System";
        return true;
    }

    #endregion

    #region Methods

    protected override void SetDefaultPrintParams()
    {
        // CharSet is set before the base call so that it is already in place when the base
        // defaults are applied.
        FontSettings.CharSet = new byte[] { 0x01 };
        base.SetDefaultPrintParams();
    }

    #endregion
}
