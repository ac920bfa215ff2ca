/*
 * Drives a single printer model that prints text only as images and answers status requests with a
 * framed reply. GetResponse reads 8-byte chunks and collects the bytes between two 0x2A markers,
 * and SplitCommand breaks the result into fields. On COM, Identify sends ENQ and accepts a
 * nine-field reply whose first field starts with 0x53. ReadStatus sends the same ENQ and passes
 * the reply to ParseAsbResponce, which maps bits of fields 3 and 5 to printer, cover, paper and
 * error state under Locker.
 */
using PrintersManager.PrinterTypes;
using System.Text;
using Galdelin.Kiosk.Devices.Printers.PrinterTypes;
using Interfaces.Printers;
using Interfaces.Printers.Enum;
using PrintersManager.Helpers;
using SkiaSharp;

namespace PrintersManager.Printers.NativePrinters {
    public class Eclipse : BasePrinter {
        public Eclipse(string port) {
            VendorId = (int)VendorTypes.Eclipse;
            ProductId = 0x0206;
            // PrintText acts only while this is true, so text printed with it switched off is
            // dropped.
            PrinterTextAsImage = true;
            PrinterBoundRates = new List<int> { 115200 };
            Port = port;
            DefaultEncoding = Encoding.GetEncoding(866);
            Encoding = Encoding.GetEncoding(866);
            FontSettings.BoldCommand = PrinterCommands.ESC_E_n;
            FontSettings.AlignTypeCommand = PrinterCommands.ESC_a;
            FontSettings.FontCommand = PrinterCommands.ESC_M_n;
            FontSettings.CharacterCodeCommand = PrinterCommands.ESC_t_n;
        }

        public override byte[] CuttCommand => new byte[] { 0x5E, 0x63, 0x7C, 0x66, 0x5E };
        public override byte[] AsbCommand => PrinterCommands.ENQ;

        public override void PrintText(string text, bool lineFeed) {
            if (PrinterTextAsImage) {
                PrintTextAsImage(text, lineFeed);
            }
        }

        /// <summary>
        /// Barcodes print nothing on this model.
        /// </summary>
        public override void PrintBarcode(string text) {
        }

        public byte[] GetResponse() {
            return GetResponse(0x2A, null, false);
        }

        //ret null si on a rien lu
        private byte[]? GetResponse(byte splitter, List<byte>? bytes, bool comandStarted) {
            if (Printer == null)
                return null;

            byte[] buffer = new byte[8];
            bytes = bytes ?? new List<byte>();

            int bytesRead = Printer.ReadResponse(buffer, 0, buffer.Length);

            if (bytesRead > 0) {
                foreach (var b in buffer.Take(bytesRead)) {
                    if (b == splitter) {
                        if (comandStarted) //fin de la reponse
                            return bytes.ToArray();
                        comandStarted = true;
                        continue;
                    }

                    if (comandStarted)
                        bytes.Add(b);
                }
            }

            if (bytesRead <= 0 || (!comandStarted && bytes.Count == 0))
                return null;

            // From here on comandStarted is true, so each later read adds every byte until the
            // closing marker.
            return GetResponse(splitter, bytes, true);
        }

        /// <summary>
        /// Sends a fixed setup command, then one command whose header holds the image height and
        /// two bits taken from the width, followed by the packed pixels. The buffered image is
        /// cleared afterwards. Height and width are cast to byte, so sizes above 255 wrap.
        /// </summary>
        protected override void PrintRasterImage(SKBitmap? image = null) {
            if (Printer == null)
                return;

            if (PrinterState != PrinterState.Ready)
                return;

            if (image == null)
                image = BufferImage;

            var imageSize = PrinterHelpers.GetImageSize(image);
            var imageByteArray = PrinterHelpers.ImageToArray(image);
            byte function = 0x00; //zoom normal
            byte HVerticalSize = 0x0A; //10 normal
            byte HHorizontalSize = 0X0A; //10 normal
            byte RasterVeticalSize = (byte)imageSize.Y; //height in pixels
            byte RasterHorizontalSize = (byte)imageSize.X; //width in pixels
            // Example: a width of 200 (0xC8) gives RL = 1 from bit 7 and HL = 0 from bit 0.
            byte RL = (byte)((RasterHorizontalSize & 128) >> 7);
            byte HL = (byte)(RasterHorizontalSize & 1);
            Printer.SendCommand(new byte[] { 0x1B, 0x28, 0x47 }, new byte[] { 0x01, 0x00, 0x01 });
            Printer.SendCommand(new byte[] { 0x1B, 0x2e, function, HVerticalSize, HHorizontalSize, RasterVeticalSize, RL, HL }, imageByteArray);
            ClearImage();
        }

        /// <summary>
        /// USB connections are accepted with no query. On COM, field 2 of the reply, read as UTF-8,
        /// becomes the firmware version.
        /// </summary>
        public override bool Identify() {
            if (Printer is IUSBPrinter) {
                ManufacturerName = "Eclipse";
                ModelName = "PSA-80-RPT";
                return true;
            }

            //on vérifie que c'est bien un eclipse, que l'on renvoie une trame bien formatée
            if (Printer is COMPrinter) {
                Printer.SendCommand(PrinterCommands.ENQ);
                var responseTab = GetResponse().SplitCommand();
                if (responseTab.Count == 9 && responseTab.Select(x => x).FirstOrDefault().FirstOrDefault() == 0x53) {
                    ManufacturerName = "Eclipse";
                    ModelName = "PSA-80-RPT";
                    FirmwareVersion = Encoding.UTF8.GetString(responseTab[2]);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Only a nine-field frame whose first field starts with 0x53 is parsed; any other frame
        /// leaves the state unchanged. The first byte of field 3 feeds the cover, paper and ready
        /// state, and bit 3 of field 5's first byte marks a cutter error.
        /// </summary>
        public override void ParseAsbResponce(byte[] asb, int? bytesRead = null) {
            var eclipseResponce = asb.SplitCommand();
            if (eclipseResponce.Count == 9 && eclipseResponce[0].Length > 0 && eclipseResponce[0].FirstOrDefault() == 0x53) {
                var statusReport = eclipseResponce[3].FirstOrDefault().GetBits();
                var dmrStatusReport = eclipseResponce[5].FirstOrDefault().GetBits();
                lock (Locker) {
                    var newErrorType = ErrorType.NoError;
                    var newPaperSensorState = PaperSensorState.NoPaper;
                    // The state is Error only when bits 2, 3 and 4 of field 3 and bit 3 of field 5
                    // are all 1; any one of them at 0 makes the OR true and gives Ready.
                    var newPrinterState = ((statusReport[3] != 1) || (statusReport[4] != 1) || (dmrStatusReport[3] != 1) || (statusReport[2] != 1) || (statusReport[4] != 1)) ? PrinterState.Ready : PrinterState.Error;
                    // The cover reads Opened only when bits 3 and 4 are both 1.
                    var newCoverState = ((statusReport[3] == 1) && (statusReport[4] == 1)) ? CoverState.Opened : CoverState.Closed;
                    
                    // Paper is Low when bits 2 and 4 are both 1 and stays NoPaper otherwise.
                    if ((statusReport[2] == 1) && (statusReport[4] == 1)) {
                        newPaperSensorState = PaperSensorState.Low;

                    }
                    if (dmrStatusReport[3] == 1) {
                        newErrorType = ErrorType.RequestedCutter;
                    }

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
        }

        /// <summary>
        /// Sets character code 0x11 every time parameters are sent, before the base class sends
        /// them.
        /// </summary>
        protected override void SendPrintParams() {
            FontSettings.CharacterCode = 0x11;
            base.SendPrintParams();
        }

        /// <summary>
        /// Ignores the buffer it is given: it sends ENQ, reads the framed reply itself and returns
        /// true whenever a Printer exists, even if ParseAsbResponce rejects the frame.
        /// </summary>
        protected override bool ReadStatus(byte[] asb) {
            if (Printer == null)
                return false;

            Printer.SendCommand(AsbCommand);

            ParseAsbResponce(GetResponse());
            return true;
        }
    }
}
