/*
 * Drives one printer model with a plain byte status protocol. Identify sends a DLE_EOT_n query and
 * accepts a one-byte reply with fixed bits. ReadStatus sends DLE_EOT_1 and passes the reply to
 * ParseAsbResponce. That method reads the first byte, then sends DLE_EOT_n queries 2 and 3 itself
 * for paper and error bits before updating state under Locker. SendPrintParams resends the
 * LeftAlign value and sets character code 0x11 each time.
 */
using Interfaces.Printers;
using Interfaces.Printers.Enum;
using PrintersManager.Helpers;
using System;
using System.Collections.Generic;
using System.Text;

namespace PrintersManager.Printers.NativePrinters {
    public class Epson : BasePrinter {
        /// <summary>
        /// Held value for LeftAlign, 0xC0 (192) until it is set, and sent as the first parameter
        /// byte of GS_L.
        /// </summary>
        private int _leftAlign = 0xC0;

        public Epson(string port) {
            PrinterBoundRates = new List<int> { 38400 };
            Port = port;
            DefaultEncoding = Encoding.GetEncoding(866);
            Encoding = Encoding.GetEncoding(866);
            BottomPadding = 5;
            FontSettings.BoldCommand = PrinterCommands.ESC_E_n;
            FontSettings.AlignTypeCommand = PrinterCommands.ESC_a;
            FontSettings.FontCommand = PrinterCommands.ESC_M_n;
            FontSettings.CharacterCodeCommand = PrinterCommands.ESC_t_n;
        }

        /// <summary>
        /// Setting this sends GS_L at once with the value and 0. Convert.ToByte throws
        /// OverflowException outside 0–255. With a null Printer only the field changes.
        /// </summary>
        private int LeftAlign {
            get => _leftAlign;
            set {
                _leftAlign = value;
                Printer?.SendCommand(PrinterCommands.GS_L, new byte[] { Convert.ToByte(value), 0 });
            }
        }
        public override byte[] CuttCommand => PrinterCommands.GS_V_0;
        public override byte[] AsbCommand => PrinterCommands.DLE_EOT_1;

        protected override byte Barcode128Specifier => 0x45;


        /// <summary>
        /// Does nothing without a Ready printer. It converts the text to the printer code page and
        /// sends it centred after GS_k_m_n with 0x47 and the character count, then a line feed.
        /// </summary>
        public override void PrintBarcode(string text) {
            if (Printer == null)
                return;
            if (PrinterState != PrinterState.Ready)
                return;
            Encoding unicodeEncoding = Encoding.Unicode;
            byte[] unicodeText = unicodeEncoding.GetBytes(text);
            byte[] asciiText = Encoding.Convert(unicodeEncoding, Encoding, unicodeText);
            FontSettings.AlignType = AlignType.Center;
            // The buffer is sized by character count, which matches the converted length while
            // Encoding is code page 866 at one byte per character.
            byte[] data = new byte[text.Length];
            asciiText.CopyTo(data, 0);
            var barcodeWritingBytes = new byte[PrinterCommands.GS_k_m_n.Length + 2];
            PrinterCommands.GS_k_m_n.CopyTo(barcodeWritingBytes, 0);
            barcodeWritingBytes[barcodeWritingBytes.Length - 2] = Convert.ToByte(0x47);
            // Convert.ToByte throws for text longer than 255 characters.
            barcodeWritingBytes[barcodeWritingBytes.Length - 1] = Convert.ToByte(text.Length);
            Printer.SendCommand(barcodeWritingBytes, data);
            Printer.SendCommand(PrinterCommands.LF);
            FontSettings.AlignType = AlignType.Left;
        }

        /// <summary>
        /// Accepts the printer only when exactly one byte comes back with bit 0 = 0, bit 1 = 1, bit
        /// 4 = 1 and bit 7 = 0; the other bits are ignored. Example: 0x12 passes, and 0x13 fails on
        /// bit 0. If nothing is read, buffer[0] stays 0 and fails the bit 1 check.
        /// </summary>
        public override bool Identify() {
            if (Printer == null)
                return false;

            var buffer = new byte[1];
            Printer.SendCommand(PrinterCommands.DLE_EOT_n, new byte[] { 0x01 });
            int bytesRead = Printer.ReadResponse(buffer, 0, buffer.Length);
            int d7 = (buffer[0] & 0x80) >> 7;
            int d6 = (buffer[0] & 0x40) >> 6;
            int d5 = (buffer[0] & 0x20) >> 5;
            int d4 = (buffer[0] & 0x10) >> 4;
            int d3 = (buffer[0] & 0x08) >> 3;
            int d2 = (buffer[0] & 0x04) >> 2;
            int d1 = (buffer[0] & 0x02) >> 1;
            int d0 = (buffer[0] & 0x01);
            if ((bytesRead != buffer.Length) || (d0 != 0) || (d1 != 0x01) || (d4 != 0x01)
                || (d7 != 0x00)) {
                return false;
            }
            SerialNumber = "unknown";
            ManufacturerName = "Epson";
            ModelName = "EU-T422";
            return true;
        }

        /// <summary>
        /// In asb[0], bit 3 set means Error and bit 2 set means the cover is Opened. The method
        /// then queries the printer itself twice more, so every call to it sends two commands.
        /// </summary>
        public override void ParseAsbResponce(byte[] asb, int? bytesRead = null) {
            lock (Locker) {
                int d7 = (asb[0] & 0x80) >> 7;
                int d6 = (asb[0] & 0x40) >> 6;
                int d5 = (asb[0] & 0x20) >> 5;
                int d4 = (asb[0] & 0x10) >> 4;
                int d3 = (asb[0] & 0x08) >> 3;
                int d2 = (asb[0] & 0x04) >> 2;
                int d1 = (asb[0] & 0x02) >> 1;

                int d0 = (asb[0] & 0x01);

                var newPrinterState = PrinterState;
                var newErrorType = ErrorType.NoError;
                var newPaperSensorState = PaperSensorState.NoPaper;
                var newCoverState = CoverState;

                newPrinterState = d3 == 0 ? PrinterState.Ready : PrinterState.Error;
                newCoverState = d2 == 0x01 ? CoverState.Opened : CoverState.Closed;

                // A fresh array, so the follow-up replies do not overwrite the caller's buffer.
                asb = new byte[8];

                Printer.SendCommand(PrinterCommands.DLE_EOT_n, new byte[] { 2 });
                bytesRead = Printer.ReadResponse(asb, 0, asb.Length);
                if (bytesRead >= 1) {
                    d7 = (asb[0] & 0x80) >> 7;
                    d6 = (asb[0] & 0x40) >> 6;
                    d5 = (asb[0] & 0x20) >> 5;
                    d4 = (asb[0] & 0x10) >> 4;
                    d3 = (asb[0] & 0x08) >> 3;
                    d2 = (asb[0] & 0x04) >> 2;
                    d1 = (asb[0] & 0x02) >> 1;

                    d0 = (asb[0] & 0x01);

                    // Only bit 5 of the second reply is used; it gives Low, and without it paper
                    // stays NoPaper.
                    if (d5 == 1)
                        newPaperSensorState = PaperSensorState.Low;
                }

                asb = new byte[8];

                Printer.SendCommand(PrinterCommands.DLE_EOT_n, new byte[] { 3 });
                bytesRead = Printer.ReadResponse(asb, 0, asb.Length);
                if (bytesRead >= 1) {
                    d7 = (asb[0] & 0x80) >> 7;
                    d6 = (asb[0] & 0x40) >> 6;
                    d5 = (asb[0] & 0x20) >> 5;
                    d4 = (asb[0] & 0x10) >> 4;
                    d3 = (asb[0] & 0x08) >> 3;
                    d2 = (asb[0] & 0x04) >> 2;
                    d1 = (asb[0] & 0x02) >> 1;

                    d0 = (asb[0] & 0x01);

                    // The checks run in order, so bit 5 (RequestedNVMemory) wins over bits 3 and 2
                    // (RequestedCutter) when both are set.
                    if (d3 == 1)
                        newErrorType = ErrorType.RequestedCutter;

                    if (d2 == 1)
                        newErrorType = ErrorType.RequestedCutter;

                    if (d5 == 1)
                        newErrorType = ErrorType.RequestedNVMemory;
                }

                // newPrinterState is only Ready or Error, so the state event is raised only on a
                // real change.
                if (PrinterState != newPrinterState || newPrinterState == PrinterState.NotReady)
                    CallPrinterStateChangedEvent = true;

                PrinterState = newPrinterState;

                if (CoverState != newCoverState)
                    CallCoverStateChangedEvent = true;

                CoverState = newCoverState;

                if (ErrorType != newErrorType && newErrorType != ErrorType.NoError)
                    CallErrorEvent = true;

                ErrorType = newErrorType;

                if (PaperSensorState != newPaperSensorState)
                    CallPaperSensorStateChangedEvent = true;

                PaperSensorState = newPaperSensorState;

                base.ParseAsbResponce(null);
            }
        }

        protected override void SendPrintParams() {
            // Assigning the property to itself runs the setter, so GS_L with the held value is
            // resent every time parameters are sent.
            LeftAlign = LeftAlign;
            FontSettings.CharacterCode = 0x11;
            base.SendPrintParams();
        }

        /// <summary>
        /// Sends DLE_EOT_1 and parses once at least one byte arrives. An empty read returns false
        /// and leaves the state unchanged.
        /// </summary>
        protected override bool ReadStatus(byte[] asb) {
            if (Printer == null)
                return false;

            Printer.SendCommand(AsbCommand);
            int bytesRead = Printer.ReadResponse(asb, 0, asb.Length);
            if (bytesRead >= 1) {
                ParseAsbResponce(asb);
                return true;
            }

            return false;
        }
    }
}
