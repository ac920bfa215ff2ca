/*
 * Drives a serial printer with its own cut, status and barcode commands, and a Bold setting that
 * swaps the bold command. PrintText splits text on CRLF, converts each piece to Encoding and sends
 * line feeds between the pieces. ParseAsbResponce decodes a multi-byte status reply from fixed
 * offsets into the shared state properties and sets change flags for the base parser. When status
 * reads keep failing, HandleReadError closes the printer and, if it had been Ready, reopens and
 * re-initialises it. Recovery attempts that throw are retried a limited number of times.
 */
using System;
using System.Collections.Generic;
using Interfaces.Printers;
using Interfaces.Printers.Enum;
using PrintersManager.Printers.Other;
using PrintersManager.PrinterTypes;

namespace PrintersManager.Printers.NativePrinters;

public class Star : Printers.BasePrinter
{
    #region Fields
    /// <summary>
    /// Counts consecutive recovery attempts that threw inside RecoverPrinter. It is reset to 0 after a
    /// pass that completes, and _maxCountChanizeUnExceptions caps it at 5.
    /// </summary>
    private int _countChanizeExceptions;
    /// <summary>
    /// Recovery starts only once the consecutive read-error count passed to HandleReadError exceeds
    /// 120.
    /// </summary>
    private const int MaxCountChanizeExceptionsInRow = 120;
    private int _maxCountChanizeUnExceptions = 5;
    private PrinterState? _recoveryState;
    #endregion

    #region Constructors
    public Star(string port)
    {
        VendorId = (int)VendorTypes.Star;
        ProductId = 0x0001;
        PrinterBoundRates = new List<int> { 9600 };

        Port = port;
        BottomPadding = 5;
        // Printed text is converted to code page 1251, while DefaultEncoding is code page 866. On
        // .NET, both require a registered code pages encoding provider.
        Encoding = System.Text.Encoding.GetEncoding(1251);
        DefaultEncoding = System.Text.Encoding.GetEncoding(866);

        // Bold on and off use different commands. The handler keeps BoldCommand in step with the
        // latest Bold value: ESC_E_n when on, ESC_E_nEnd when off.
        FontSettings.BoldChanged += (a, c) =>
        {
            FontSettings.BoldCommand = FontSettings.Bold ? PrinterCommands.ESC_E_n : PrinterCommands.ESC_E_nEnd;
        };

        FontSettings.UnderlineCommand = PrinterCommands.ESC_DASH_n;
        FontSettings.CharSpacingCommand = PrinterCommands.ESC_SP_n;
        FontSettings.FontCommand = PrinterCommands.ESC_RS_E;
        FontSettings.RotationCommand = PrinterCommands.ESC_T_n;
        FontSettings.InvertingCommand = PrinterCommands.ESC_BRACE_n;
        FontSettings.CharacterCodeCommand = PrinterCommands.GS_t;
        FontSettings.CharSetCommand = PrinterCommands.ESC_R_n;
    }
    #endregion

    #region IPrinter Members

    public override byte[] CuttCommand => new byte[] { 0x1B, 0x64, 0x00 };

    public override byte[] AsbCommand => new byte[] { 0x1B, 0x06, 0x01 };

    public override void PrintBarcode(string text)
    {
        if (Printer == null || PrinterState != PrinterState.Ready)
        {
            return;
        }

        // The barcode data is the ASCII text followed by 0x1E, so "123" becomes {'1', '2', '3',
        // 0x1E}.
        var barCode = new byte[System.Text.Encoding.ASCII.GetBytes(text).Length + 1];
        var i = 0;
        foreach (var t in System.Text.Encoding.ASCII.GetBytes(text))
        {
            barCode[i] = t;
            i++;
        }

        barCode[barCode.Length - 1] = 0x1E;

        var prefix = new byte[] { 0x1B, 0x62 };
        // The four parameters are written from the end backwards, so the command is {0x1B, 0x62,
        // 0x06, 0x01, 0x03, 0x96}.
        var commandWithParams = new byte[prefix.Length + 4];

        i = 0;
        foreach (var t in prefix)
        {
            commandWithParams[i] = t;
            i++;
        }

        commandWithParams[commandWithParams.Length - 1] = 0x96;
        commandWithParams[commandWithParams.Length - 2] = 0x3;
        commandWithParams[commandWithParams.Length - 3] = 0x1;
        commandWithParams[commandWithParams.Length - 4] = 0x6;

        Printer.SendCommand(commandWithParams, barCode);
    }

    public override void PrintText(string text, bool lineFeed)
    {
        text = text.ToPrintable(Encoding);
        // Tabs become three spaces after the printable conversion.
        text = text.Replace("\t", "   ");

        System.Text.Encoding unicode = System.Text.Encoding.Unicode;
        int startIndex = 0;
        int crlfIndex;
        var str = "";
        byte[] bytes = null;
        byte[] encodedBytes = null;

        // Each CRLF-terminated piece is converted and sent, followed by a line feed. An empty
        // piece sends only the line feed, so "A\r\n\r\nB" prints A, a blank line and then B.
        while ((crlfIndex = text.IndexOf("\r\n", startIndex, StringComparison.Ordinal)) != -1)
        {
            str = text.Substring(startIndex, crlfIndex - startIndex);
            startIndex = crlfIndex + 2;
            if (str != string.Empty)
            {
                bytes = unicode.GetBytes(str);
                encodedBytes = System.Text.Encoding.Convert(unicode, Encoding, bytes);
                // Bold is set false before each complete line and true before the trailing piece.
                // Through the BoldChanged handler registered in the constructor, this switches
                // BoldCommand.
                FontSettings.Bold = false;
                Printer.SendCommand(encodedBytes);
            }

            Printer.SendCommand(PrinterCommands.LF);
        }

        str = text.Substring(startIndex, text.Length - startIndex);
        if (str != string.Empty)
        {
            bytes = unicode.GetBytes(str);
            encodedBytes = System.Text.Encoding.Convert(unicode, Encoding, bytes);
            FontSettings.Bold = true;
            Printer.SendCommand(encodedBytes);
        }

        // Text after the last CRLF ends with a line feed only when lineFeed is true.
        if (lineFeed)
        {
            Printer.SendCommand(PrinterCommands.LF);
        }
    }

    public override void ParseAsbResponce(byte[] asb, int? bytesRead = null)
    {
        // The reply must hold at least ten bytes, since asb[3], asb[4], asb[6] and asb[9] are
        // read, and bytesRead is ignored. Within each byte the variables are named from the most
        // significant bit down.
        lock (Locker)
        {
            var b2 = (asb[3] & 0x80) >> 7;
            var b3 = (asb[3] & 0x40) >> 6;
            var b4 = (asb[3] & 0x20) >> 5;
            var b5 = (asb[3] & 0x10) >> 4;
            var b6 = (asb[3] & 0x8) >> 3;
            var b7 = (asb[3] & 0x4) >> 2;
            int b8 = (asb[3] & 0x2) >> 1;
            int b9 = (asb[3] & 0x1) >> 0;

            int b10 = (asb[6] & 0x80) >> 7;
            int b11 = (asb[6] & 0x40) >> 6;
            int b12 = (asb[6] & 0x20) >> 5;
            int b13 = (asb[6] & 0x10) >> 4;
            int paperEnd = (asb[6] & 0x8) >> 3;
            int paperNearEnd1 = (asb[6] & 0x4) >> 2;
            int paperNearEnd2 = (asb[6] & 0x2) >> 1;
            int b17 = (asb[6] & 0x1) >> 0;

            int b18 = (asb[4] & 0x80) >> 7;
            int b19 = (asb[4] & 0x40) >> 6;
            int b20 = (asb[4] & 0x20) >> 5;
            int b21 = (asb[4] & 0x10) >> 4;
            int b22 = (asb[4] & 0x8) >> 3;
            int b23 = (asb[4] & 0x4) >> 2;
            int b24 = (asb[4] & 0x2) >> 1;
            int mechanicalError = (asb[4] & 0x1) >> 0;

            PrinterState printerState = PrinterState;
            ErrorType printerError = ErrorType.NoError;
            PaperSensorState paperState = PaperSensorState.Ok;
            CoverState coverState = CoverState;
            bool isPaperFeed = false;

            // Ready depends only on bit 0x08 of asb[3], and bit 0x20 of that byte gives the cover
            // state. Any nonzero asb[9] counts as paper feed.
            printerState = b6 == 0x00 ? PrinterState.Ready : PrinterState.NotReady;
            coverState = b4 == 0x01 ? CoverState.Open : CoverState.Closed;

            if (asb[9] != 0)
            {
                isPaperFeed = true;
            }

            // The error and paper values are assigned rather than combined, so a later match
            // overrides an earlier one. Bit 0x20 of asb[4] (FatalError) wins over bit 0x08 (Jam).
            // Paper end (0x08 in asb[6]) wins over near-end (0x04 or 0x02), so asb[6] = 0x0C gives
            // NoPaper.
            if (b22 == 0x01)
            {
                printerError = ErrorType.Jam;
            }
            if (b20 == 0x01)
            {
                printerError = ErrorType.FatalError;
            }

            if (paperNearEnd1 == 0x01 || paperNearEnd2 == 0x01)
            {
                paperState = PaperSensorState.NearEnd;
            }

            if (paperEnd == 0x01)
            {
                paperState = PaperSensorState.NoPaper;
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

            // The paper-feed flag is raised only when feeding starts, and errors are flagged only
            // when a new non-NoError value appears.
            if (IsPaperFeed != isPaperFeed && isPaperFeed)
            {
                CallPaperFeedEvent = true;
            }
            IsPaperFeed = isPaperFeed;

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
    #endregion

    #region Methods
    /// <summary>
    /// Always returns true. Once the count passes 120, every further failing read (121, 122 and so
    /// on) runs another recovery.
    /// </summary>
    protected override bool HandleReadError(int errorInRowCounter)
    {
        if (errorInRowCounter > MaxCountChanizeExceptionsInRow)
        {
            RecoverPrinter();
        }

        return true;
    }

    /// <summary>
    /// The state is forced to NotReady and the port is closed. Only a printer that was Ready
    /// beforehand is reopened and re-initialised, so one that was already NotReady stays closed.
    /// </summary>
    private void RecoverPrinter()
    {
        PrinterState curState = _recoveryState ?? PrinterState;
        try
        {
            Logger.Error("Ошибка при чтении статуса принтера");
            RefreshPrinterState(PrinterState.NotReady);
            Close();

            if (curState == PrinterState.Ready)
            {
                Logger.Error("Реинициализация принтера");
                Open();
                Init();
            }

            _countChanizeExceptions = 0;
            _recoveryState = null;
        }
        catch (Exception ex)
        {
            // Any exception reruns the whole method recursively, up to five times in a row. At the
            // limit the exception is logged and the counter stays at 5, so later calls make one
            // attempt each until a pass that completes resets it.
            if (_countChanizeExceptions < _maxCountChanizeUnExceptions)
            {
                _countChanizeExceptions++;
                _recoveryState = curState;
                RecoverPrinter();
            }
            else
            {
                _recoveryState = null;
                Logger.Error(ex.ToString());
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

        // Only a serial transport is queried. Other transports skip straight to the fixed
        // identity.
        if (Printer is COMPrinter)
        {
            byte[] asb = new byte[8];
            Printer.SendCommand(new byte[] { 0x1B, 0x6, 0x1 });
            var bytesRead = Printer.ReadResponse(asb, 0, asb.Length);

            var b2 = (asb[1] & 0x80) >> 7;
            var b3 = (asb[1] & 0x40) >> 6;
            var b4 = (asb[1] & 0x20) >> 5;
            var b5 = (asb[1] & 0x10) >> 4;
            var b6 = (asb[1] & 0x8) >> 3;
            var b7 = (asb[1] & 0x4) >> 2;
            var b8 = (asb[1] & 0x2) >> 1;
            var b9 = (asb[1] & 0x1) >> 0;

            // Exactly eight bytes must arrive, and bits 0x01, 0x10 and 0x40 of the second byte
            // must be clear.
            if (bytesRead != asb.Length || b9 != 0 || b5 != 0 || b3 != 0)
            {
                return false;
            }

            // Bits 0x02, 0x04, 0x08 and 0x20 of that byte are joined in that order as binary
            // digits. For example, 0x2A gives "1011", so FirmwareVersion is "11".
            FirmwareVersion = Convert.ToInt32($"{b8}{b7}{b6}{b4}", 2).ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        ModelName = "TUP-992";
        SerialNumber = "unknown";
        ManufacturerName = "Star";
        return true;
    }

    #endregion

    #region Methods

    protected override void SetDefaultPrintParams()
    {
        // Character set 1 and character code 0x0A are set before the base defaults run.
        FontSettings.CharSet = new byte[] { 0x01 };
        FontSettings.CharacterCode = 0x0A;
        base.SetDefaultPrintParams();
    }

    #endregion
}
