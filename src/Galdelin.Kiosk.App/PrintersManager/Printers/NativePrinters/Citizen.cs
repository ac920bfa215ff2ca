/*
 * Drives one receipt printer family on top of BasePrinter. The constructor fixes the USB ids, the
 * 19200 baud rate, code page 866 and the font command bytes, and the overrides supply the cut,
 * status-back and barcode commands. Init and CuttPaper branch on ProductId, which only Identify
 * sets here. ParseAsbResponce turns each status response into cover, paper, error and overall
 * state under Locker and sets the Call…Event flags on changes before handing off to the base.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Interfaces.Printers.Enum;
using Interfaces.Printers;
using PrintersManager.PrinterTypes;

namespace PrintersManager.Printers.NativePrinters
{
    public class Citizen : BasePrinter
    {
        public Citizen(string port)
        {
            Port = port;
            ProductIds = new List<int> { 0x51, 0x7D2 };
            PrinterBoundRates = new List<int> { 19200 };
            // PrintBarcode converts text into whatever Encoding holds at call time, which starts
            // as code page 866.
            Encoding = Encoding.GetEncoding(866);
            DefaultEncoding = Encoding.GetEncoding(866);

            VendorId = (int)VendorTypes.Citizen;

            FontSettings.AlignTypeCommand = PrinterCommands.ESC_a_n;
            FontSettings.BoldCommand = PrinterCommands.ESC_E_n;
            FontSettings.UnderlineCommand = PrinterCommands.ESC_DASH_n;
            FontSettings.CharSpacingCommand = PrinterCommands.ESC_SP_n;
            FontSettings.FontCommand = PrinterCommands.ESC_M_n;
            FontSettings.RotationCommand = PrinterCommands.ESC_V_n;
            FontSettings.InvertingCommand = PrinterCommands.ESC_BRACE_n;
            FontSettings.SmoothingCommand = PrinterCommands.GS_B_n;
            FontSettings.CharacterCodeCommand = PrinterCommands.ESC_t_n;
            FontSettings.CharSetCommand = PrinterCommands.ESC_R_n;
        }

        public override byte[] CuttCommand => PrinterCommands.GS_V_m_n;
        public override byte[] AsbCommand => PrinterCommands.GS_a_n_E;
        protected override byte Barcode128Specifier => (byte)'I';

        /// <summary>
        /// Only for product id 0x75 is DLE_DC4 sent and its three-byte reply read and dropped
        /// before the base initialisation.
        /// </summary>
        public override void Init()
        {
            if (Printer == null) return;
            if (ProductId == 0x75)
            {
                Printer.SendCommand(PrinterCommands.DLE_DC4);
                var readOut = new byte[3];
                Printer.ReadResponse(readOut, 0, readOut.Length);
            }

            base.Init();
        }

        /// <summary>
        /// Does nothing unless PrinterState is Normal, so barcodes are silently dropped while an
        /// error is pending. The converted text follows a three-byte header and one length byte:
        /// "12345" gives 5, but because of the byte cast a 300-byte text would announce 44.
        /// </summary>
        public override void PrintBarcode(string text)
        {
            if (Printer == null) return;
            if (PrinterState != PrinterState.Normal) return;
            var unicodeEncoding = Encoding.Unicode;
            var textInUnicode = unicodeEncoding.GetBytes(text);
            var textInPrinterEncoding = Encoding.Convert(unicodeEncoding, Encoding, textInUnicode);
            var init = new byte[] { 0x1d, 0x6b, 0x45 };
            var newCommand = new byte[init.Length + 1];
            init.CopyTo(newCommand, 0);
            newCommand[init.Length] = (byte)textInPrinterEncoding.Length;
            Printer.SendCommand(newCommand, textInPrinterEncoding);
        }

        protected override void CuttPaper()
        {
            if (Printer == null) return;
            base.CuttPaper();
            // The extra GS_R_0 command follows the base cut only on product id 0x75.
            if (ProductId == 0x75) Printer.SendCommand(PrinterCommands.GS_R_0);
        }

        public override void ParseAsbResponce(byte[] asb, int? bytesRead = null)
        {
            lock (Locker)
            {
                // Responses whose first byte fails this mask are ignored: of the bits 128, 16, 2
                // and 1, only 16 may be set. For example, 0x30 passes (0x30 & 147 = 16) and,
                // having bit 32 set, reports the cover open.
                if ((asb[0] & 147) != 16) return;
                var error = ErrorType.None;
                var paperFeedSensor = PaperSensorState.More;
                var paperFeedBtnState = false;
                var coverState = (asb[0] & 32) == 32 ? CoverState.Open : CoverState.Close;
                if ((asb[0] & 64) == 64) paperFeedBtnState = true;
                if (((asb[1] & 4) == 4)) error |= ErrorType.MechanismE;
                if (((asb[1] & 8) == 8)) error |= ErrorType.Cutter;
                if (((asb[1] & 32) == 32)) error |= ErrorType.PaperJam;
                if (((asb[1] & 64) == 64)) error |= ErrorType.OverVoltageChangeReset;
                // Paper-out is set whenever the 4 bit of the third byte is on, whatever the cover
                // state.
                if ((asb[2] & 4) == 4) paperFeedSensor |= PaperSensorState.Out;
                if (CoverState != coverState) CallCoverStateChangedEvent = true;
                CoverState = coverState;
                if (IsPaperFeed != paperFeedBtnState && paperFeedBtnState) CallPaperFeedEvent = true;
                IsPaperFeed = paperFeedBtnState;
                // An error event is flagged only when the error set changes to something other
                // than None. Clearing errors updates ErrorType silently, and the paper-feed flag
                // is set only on a press.
                if (ErrorType != error && error != ErrorType.None) CallErrorEvent = true;
                ErrorType = error;
                if (PaperSensorState != paperFeedSensor) CallPaperSensorStateChangedEvent = true;
                PaperSensorState = paperFeedSensor;
                // Error whenever the combined integer values of the error, cover and paper states
                // are non-zero.
                var PrState = (((int)ErrorType | (int)CoverState | (int)PaperSensorState) != 0) ? PrinterState.Error : PrinterState.Normal;
                if (PrinterState != PrState || PrState == PrinterState.None)
                {
                    CallPrinterStateChangedEvent = true;
                }

                PrinterState = PrState;
                // With paper out plus a cutter or mechanism error, DLE_ENQ_n 2 is sent; a send
                // failure is swallowed so parsing still completes.
                if (PaperSensorState == PaperSensorState.Out)
                {
                    if (((ErrorType & ErrorType.Cutter) > 0) || ((ErrorType & ErrorType.MechanismE) > 0))
                    {
                        try
                        {
                            Printer?.SendCommand(PrinterCommands.DLE_ENQ_n, new byte[] { 0x02 });
                        }
                        catch
                        {
                        }
                    }
                }

                base.ParseAsbResponce(null);
            }
        }

        public override bool Identify() => Identify(false);

        /// <summary>
        /// isLpt changes the outcome only for the 0x30 reply, which it turns into product id 0x31
        /// with the parallel model name and the ROM version as firmware.
        /// </summary>
        public bool Identify(bool isLpt)
        {
            try
            {
                if (Printer == null) return false;
                var readOut = new byte[1];
                Printer.SendCommand(PrinterCommands.GS_I_n, new byte[] { 0x01 });
                if (Printer.ReadResponse(readOut, 0, readOut.Length) != readOut.Length) return false;
                // A short read or any reply other than 0x75, 0x30 or 0x51 returns false before
                // ProductId is touched.
                if (readOut[0] != 0x75 && readOut[0] != 0x30 && readOut[0] != 0x51) return false;
                ProductId = readOut[0];

                Printer.SendCommand(PrinterCommands.GS_I_n, new byte[] { 0x03 });
                if (Printer.ReadResponse(readOut, 0, readOut.Length) != readOut.Length) return false;
                // The ROM version is the reply byte written in decimal, so 0x12 becomes "18".
                RomVersionId = readOut[0].ToString(CultureInfo.InvariantCulture);
                var trimChars = new[] { '\x00', ' ', (char)0x5F };
                var resString = string.Empty;
                if (ProductId == 0x75)
                {
                    if (Printer is COMPrinter compPrinter)
                    {
                        Printer.SendCommand(PrinterCommands.GS_I_n, new byte[] { 0x41 });
                        resString = compPrinter.ReadLineFromPort();
                        FirmwareVersion = resString.Trim(trimChars);

                        Printer.SendCommand(PrinterCommands.GS_I_n, new byte[] { 0x43 });
                        resString = compPrinter.ReadLineFromPort();
                        ModelName = resString.Trim(trimChars);

                        Printer.SendCommand(PrinterCommands.GS_I_n, new byte[] { 0x44 });
                        resString = compPrinter.ReadLineFromPort();
                        SerialNumber = resString.Trim(trimChars);
                    }
                }
                else if (ProductId == 0x51)
                {
                    FirmwareVersion = "unknown";
                    ModelName = "CT-S2000_S";
                    SerialNumber = "unknown";
                }
                else
                {
                    FirmwareVersion = "unknown";
                    ModelName = "CBM1000II_S";
                    SerialNumber = "unknown";
                    if (isLpt)
                    {
                        ProductId = 0x31;
                        ModelName = "CBM1000II_P";
                        FirmwareVersion = RomVersionId;
                    }
                }

                // The reply is read only on a COMPrinter; on any other port resString is still
                // empty, so ManufacturerName ends up empty.
                Printer.SendCommand(PrinterCommands.GS_I_n, new byte[] { 0x42 });
                if (Printer is COMPrinter comPrinter) resString = comPrinter.ReadLineFromPort();
                ManufacturerName = resString.Trim(trimChars);
                return true;
            }
            catch (PrinterException)
            {
                // Only PrinterException maps to false; other exceptions from the port reach the
                // caller.
                return false;
            }
        }

        protected override void SetDefaultPrintParams()
        {
            // Character code 7 and a one-byte zero character set are set before the base applies
            // its own defaults.
            FontSettings.CharacterCode = 7;
            FontSettings.CharSet = new byte[1];
            base.SetDefaultPrintParams();
        }
    }
}
