/*
 * Drives receipt printers of vendor 0x0DD4. The constructor sets ids, baud rates, code page 866
 * and the font command table. Identify then sets ProductId and the model strings, either by
 * querying the printer over COM or from the USB id already held. ProductId selects the image
 * method, the status request and the character code. StatusThreadProc loops reading six-byte
 * status frames into ParseAsbResponce, which updates the shared state under Locker and sets the
 * Call...Event flags. After a long run of failed reads, RecoverPrinter closes and reopens the
 * printer.
 */
using PrintersManager.PrinterTypes;
using System.Text;
using Galdelin.Kiosk.Devices.Printers.PrinterTypes;
using Interfaces.Printers;
using Interfaces.Printers.Enum;
using PrintersManager.Helpers;
using SkiaSharp;

namespace PrintersManager.Printers.NativePrinters {
    public class Custom : BasePrinter {
        /// <summary>
        /// Counts consecutive failures in StatusThreadProc. It returns to 0 on any full six-byte
        /// read, and it also grows when the periodic status request fails with a non-printer
        /// exception.
        /// </summary>
        private int _countChanizeExceptions = 0;
        /// <summary>
        /// Once the count is above 300, every further failure in the status loop calls RecoverPrinter,
        /// because nothing but a good read resets the count.
        /// </summary>
        private const int MaxCountChanizeExceptions = 300;

        /// <summary>
        /// Limits RecoverPrinter's recursive retries: a retry happens only while
        /// _countChanizeRetries is below this value. Each retry raises that count by one, and a
        /// pass that completes sets it to 0.
        /// </summary>
        private int _maxCountChanizeUnExceptions = 5;
        private int _countChanizeRetries = 0;
        private PrinterState? _recoveryState;
        /// <summary>
        /// Product ids the printers report. Tpl82_5 is written in decimal: 370 is 0x0172.
        /// </summary>
        private enum CustomTypes {
            Vkp80_II = 0x0000015D,
            Vkp80_III = 0x00000205,
            Tg2480 = 0x000001A8,
            Tpl82_5=370

        }
        public Custom(string port) {
            VendorId = (int)VendorTypes.Custom;

            PrintAsRasterImage = PrinterHelpers.PrintersSettings.PrintAsRasterImage;
            // 0x015D and 0x0205 are the Vkp80_II and Vkp80_III values, and 0x0172 is Tpl82_5.
            ProductIds = new List<int> { 0x0000, (int)CustomTypes.Vkp80_II, (int)CustomTypes.Vkp80_III, (int)CustomTypes.Tg2480, (int)CustomTypes.Tpl82_5 };
            PrinterBoundRates = new List<int> { 19200, 38400, 57600, 115200 };
            Port = port;
            // On .NET, code page 866 is available only after the code-pages encoding provider has
            // been registered; before that, GetEncoding(866) throws.
            DefaultEncoding = Encoding.GetEncoding(866);
            Encoding = Encoding.GetEncoding(866);
            // Only product 0x0172 (Tpl82_5) gets a bottom padding of 6, based on the ProductId
            // held when the constructor runs.
            if (ProductId == (int)CustomTypes.Tpl82_5)
                BottomPadding = 6;
            // FontSettings takes the command used for each font attribute; attributes not assigned
            // here keep whatever FontSettings already holds.
            FontSettings.AlignTypeCommand = PrinterCommands.ESC_a_n;
            FontSettings.BoldCommand = PrinterCommands.ESC_E_n;
            FontSettings.ItalicCommand = PrinterCommands.ESC_4_n;
            FontSettings.UnderlineCommand = PrinterCommands.ESC_DASH_n;
            FontSettings.CharSpacingCommand = PrinterCommands.ESC_SP_n;
            FontSettings.FontCommand = PrinterCommands.ESC_M_n;
            FontSettings.RotationCommand = PrinterCommands.ESC_V_n;
            FontSettings.InvertingCommand = PrinterCommands.ESC_BRACE_n;
        }

        /// <summary>
        /// The same mode byte appears as the third byte of the raw barcode command in
        /// PrintBarcode39.
        /// </summary>
        protected override byte Barcode128Specifier => 0x45;
        /// <summary>
        /// Every model except Tg2480 gets GS_ASB_F. Tg2480 gets DLE_EOT_14, the same request that
        /// CheckPrinter and the status loop send.
        /// </summary>
        public override byte[] AsbCommand {
            get {
                if (ProductId != (int)CustomTypes.Tg2480)
                    return PrinterCommands.GS_ASB_F;
                return PrinterCommands.DLE_EOT_14;
            }
        }

        /// <summary>
        /// Vkp80 models follow the PrintAsRasterImage setting, and Tg2480 (0x1A8) always gets
        /// bit-image output. Any other product id, Tpl82_5 included, sends nothing here.
        /// </summary>
        public override void PrintImage(SKBitmap? image = null) {
            if (ProductId == (int)CustomTypes.Vkp80_II || ProductId == (int)CustomTypes.Vkp80_III) {
                if (PrintAsRasterImage) {
                    PrintRasterImage(image);
                } else {
                    PrintBitImage(image);
                }
            } else if (ProductId == (int)CustomTypes.Tg2480) {
                PrintBitImage(image);
            }
        }

        /// <summary>
        /// A pending buffered image is centred and printed first, so it comes out above the QR
        /// code. The QR bitmap then goes through PrintImage and follows the same product-id rules.
        /// </summary>
        public override void PrintQrCode(string text) {
            if (HasImage) {
                BufferImage = CenterPicture(BufferImage);
                PrintImage();
            }

            PrintImage(CenterPicture(PrinterHelpers.GenerateQrCodeFast(text)));
        }

        /// <summary>
        /// Does nothing unless the state is Ready. Example: "AB12" is only digits and upper case
        /// and is 4 long, so it prints as Code 39, or as a Code 128 image with height factor 0.4
        /// when text is printed as images. "ab12" takes the Code 128 command or a 0.35 image. Any
        /// text over 18 characters is always drawn as a 0.15 image.
        /// </summary>
        public override void PrintBarcode(string text) {
            if (PrinterState != PrinterState.Ready)
                return;
            if (HasImage) {
                BufferImage = CenterPicture(BufferImage);
                PrintImage();
            }
            // IsUpper is true for any Unicode upper-case letter, not only A–Z. An empty string
            // also satisfies All and takes this branch.
            bool htmlCharsOnly = text.All(c => Char.IsDigit(c) || Char.IsUpper(c));
            if (htmlCharsOnly && text.Length <= 18) {
                if (PrinterTextAsImage) {
                    PrintBarcode128AsImage(text, heightCoefficient: 0.4f);
                } else {
                    PrintBarcode39(text);
                }

            } else if (text.Length <= 18) {
                if (PrinterTextAsImage) {
                    PrintBarcode128AsImage(text, heightCoefficient: 0.35f);
                } else {
                    PrintBarcode128(text);
                }
            } else {
                PrintBarcode128AsImage(text, heightCoefficient: 0.15f);
            }
        }

        /// <summary>
        /// Sends the text in the printer code page after a raw barcode command with mode byte 0x45
        /// and a one-byte length, with the readable line below. Alignment is set first and put back
        /// to Left at the end.
        /// </summary>
        public void PrintBarcode39(string text, bool printHRI = true, AlignType alignType = AlignType.Center) {
            FontSettings.AlignType = alignType;
            Encoding unicodeEncoding = Encoding.Unicode;
            byte[]? unicodeText = null;
            unicodeText = unicodeEncoding.GetBytes(text);
            // For code page 866 this gives one byte per character, so the length byte below equals
            // the character count; the cast to byte wraps for lengths above 255.
            var asciiBytes = Encoding.Convert(unicodeEncoding, Encoding, unicodeText);

            Printer!.SendCommand(new byte[] { 0x1D, 0x50, 100, 100 });
            Printer.SendCommand(PrinterCommands.GS_w, new byte[] { 0x02 });
            Printer.SendCommand(PrinterCommands.HRI_BelowBarcode);
            Printer.SendCommand(new byte[] { 0x1D, 0x6B, 0x45 }, new byte[] { (byte)asciiBytes.Length });
            Printer.SendCommand(asciiBytes);
            // Resends the command from the start of the method with 0,0 in place of 100,100 once
            // the barcode data has gone out.
            Printer.SendCommand(new byte[] { 0x1D, 0x50, 0, 0 });
            FontSettings.AlignType = AlignType.Left;

        }

        /// <summary>
        /// The payload is the text in the printer code page plus a trailing 0, and the length byte
        /// counts that 0. Example: "ab12" gives 4 bytes plus the 0, so the length byte is 5.
        /// </summary>
        public void PrintBarcode128(string text, bool printHRI = true, AlignType alignType = AlignType.Center) {
            if (PrinterState != PrinterState.Ready)
                return;

            FontSettings.AlignType = alignType;
            Encoding unicodeEncoding = Encoding.Unicode;
            List<byte> commandText = new List<byte>();
            commandText.AddRange(Encoding.Convert(unicodeEncoding, Encoding, unicodeEncoding.GetBytes(text)));
            commandText.Add(0);
            Printer.SendCommand(PrinterCommands.GS_w, new byte[] { 0x02 });
            Printer.SendCommand(PrinterCommands.HRI_BelowBarcode);
            Printer.SendCommand(new byte[] { 0x1D, 0x6B, 0x8, 0x7B, 0x42 }, new byte[] { (byte)commandText.Count });
            Printer.SendCommand(commandText!.ToArray());
            FontSettings.AlignType = AlignType.Left;
        }
        /// <summary>
        /// Renders Code 128 with module width 2 and the given height factor, then centres the
        /// bitmap if asked and prints it through PrintImage, so the product-id rules there apply.
        /// </summary>
        public void PrintBarcode128AsImage(string text, bool printHRI = true, AlignType alignType = AlignType.Center,float rotateDegrees=90, float heightCoefficient = 0.15f) {
            var bitmap=Utilities.GenCode128.Code128Rendering.MakeBarcodeImage(text, 2, true, heightCoefficient);

            // A barcode as wide as MaxImageWidth or wider is turned to LeftBottom orientation, so
            // its length runs along the paper instead of across the printable width.
            if (bitmap.Width >= MaxImageWidth) {
                bitmap = Utilities.GenCode128.Code128Rendering.RotateBitmap(bitmap,SKEncodedOrigin.LeftBottom);
            }
            if (alignType==AlignType.Center)
                bitmap = CenterPicture(bitmap);
            PrintImage(bitmap);
        }
        /// <summary>
        /// Puts the two start bytes 0x7B 0x43 before the bytes from EncodeTextToBarcode128 and
        /// sends them after GS_k_m_n with 0x49 and the total count. Example: 6 encoded bytes give a
        /// length byte of 8.
        /// </summary>
        public override void PrintBarcodeTypeC(string text) {
            if (Printer == null)
                return;
            if (PrinterState != PrinterState.Ready)
                return;

            FontSettings.AlignType = AlignType.Center;
            List<byte> commandText = new List<byte>();
            byte[] start = new byte[] { 0x7B, 0x43 };
            commandText.AddRange(start);
            commandText.AddRange(EncodeTextToBarcode128(text));

            Printer.SendCommand(PrinterCommands.GS_w, new byte[] { 0x02 });
            Printer.SendCommand(PrinterCommands.GS_k_m_n, new byte[] { 0x49, (byte)commandText.Count });
            Printer.SendCommand(commandText!.ToArray());
            FontSettings.AlignType = AlignType.Left;
        }

        /// <summary>
        /// Runs the base class's cut first, then sends GS_e_n with three more bytes, so every cut
        /// sends both.
        /// </summary>
        protected override void CuttPaper() {
            if (Printer == null)
                return;
            base.CuttPaper();
            byte[] cuttCommand = new byte[] { 0x20, 0x05, 0x03 };
            Printer.SendCommand(PrinterCommands.GS_e_n, cuttCommand);
        }

        /// <summary>
        /// The printer counts as present when a DLE_EOT_14 request gets exactly six bytes back; the
        /// bytes themselves are not checked. A null Printer gives false.
        /// </summary>
        public override bool CheckPrinter() {
            if (Printer == null)
                return false;
            Printer.SendCommand(PrinterCommands.DLE_EOT_14);
            byte[] buffer = new byte[6];
            int bytesRead = Printer.ReadResponse(buffer, 0, buffer.Length);
            if (bytesRead != buffer.Length)
                return false;

            return true;
        }
        /// <summary>
        /// Name for the serial model string. Tg2480 and unknown ids give an empty string, so
        /// ModelName becomes just "-S".
        /// </summary>
        private string GetProductName
        {
            get
            {
                if (ProductId == (int)CustomTypes.Tpl82_5)
                    return "Tpl82.5";
                else if (ProductId == (int)CustomTypes.Vkp80_III)
                {
                    return "Vkp80 III";
                }
                else if (ProductId == (int)CustomTypes.Vkp80_II)
                {
                    return "Vkp80 II";
                }
                return string.Empty;
            }
        }
        /// <summary>
        /// Over COM it makes two queries: a one-byte reply picks the product id and a four-byte
        /// reply gives the ROM version. Over USB it queries nothing and maps the ProductId it
        /// already holds to a model name. Any other connection type returns false.
        /// </summary>
        public override bool Identify()
        {
            if (Printer is COMPrinter)
            {
                var buffer = new byte[1];
                Printer.SendCommand(PrinterCommands.GS_I_n, new byte[] { 0x01 });
                // Only replies 0x5D, 0x5E, 0x10 and 0x72 are accepted. A short read or any other
                // byte fails identification before the second query is sent.
                if (Printer.ReadResponse(buffer, 0, buffer.Length) != buffer.Length || (buffer[0] != 0x5D && buffer[0] != 0x5E && buffer[0] != 0x10 && buffer[0] != 0x72))
                    return false;

                // 0x72 maps to 0x0172 (Tpl82_5); 0x5D, 0x5E and 0x10 all reach the last branch and
                // map to 0x015D (Vkp80_II).
                if (buffer[0] == 0x72)
                    ProductId = (int)CustomTypes.Tpl82_5;
                else if (buffer[0] == 0xFF)
                    ProductId = (int)CustomTypes.Vkp80_III;
                else
                    ProductId = (int)CustomTypes.Vkp80_II;

                buffer = new byte[4];
                Printer.SendCommand(PrinterCommands.GS_I_n, new byte[] { 0x03 });
                if (Printer.ReadResponse(buffer, 0, buffer.Length) != buffer.Length)
                    return false;

                // The four reply bytes are decoded as ASCII from offset 0, and the same string
                // serves as both the ROM and the firmware version.
                RomVersionId = GetStringFromArray(Encoding.ASCII, buffer, 0, buffer.Length);
                FirmwareVersion = RomVersionId;
                SerialNumber = "unknown";
                ManufacturerName = "Custom";
                ModelName = $"{GetProductName}-S";
                return true;
            }
            else if (Printer is IUSBPrinter)
            {
                // An id not listed here leaves ModelName as it was, yet the method still returns
                // true.
                if (ProductId == (int)CustomTypes.Vkp80_II)
                    ModelName = "VKP80II-U";
                else if (ProductId == (int)CustomTypes.Vkp80_III)
                    ModelName = "VKP80III-U";
                else if (ProductId == (int)CustomTypes.Tg2480)
                    ModelName = "TG2480";
                else if (ProductId == (int)CustomTypes.Tpl82_5)
                    ModelName = "TPL82.5-U";
                FirmwareVersion = "unknown";
                SerialNumber = "unknown";
                ManufacturerName = "Custom";
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only six-byte frames that start 0x10 0x0F are handled; anything else leaves the state
        /// untouched. Byte 2 gives the ready/error and paper bits, byte 3 the cover and byte 5 the
        /// errors. Each new value is compared with the old one to set its flag, and then the base
        /// method runs with null, all under Locker.
        /// </summary>
        public override void ParseAsbResponce(byte[] asb, int? bytesRead = null) {
            lock (Locker) {
                if (asb.Length == 6 && asb[0] == 0x10 && asb[1] == 0x0F) {
                    var newPrinterState = PrinterState;
                    var newErrorType = ErrorType.NoError;
                    // Paper starts at NoPaper, and Low and Corrupted are ORed onto it below, so a
                    // frame with neither bit set leaves it at NoPaper.
                    var newPaperSensorState = PaperSensorState.NoPaper;
                    var newCoverState = CoverState;
                    var newIsPaperFeed = false;

                    var printerStateBits = asb[2].GetBits().ToList();
                    var coverStateBits = asb[3].GetBits().ToList();
                    var errorsBits = asb[5].GetBits().ToList();
                    // Element 0 of byte 2's bits sets both the Error state and the Low paper flag.
                    // Example: if only element 2 of byte 2 is set, the state is Ready and paper
                    // becomes NoPaper with Corrupted.
                    if (printerStateBits[0] > 0 || errorsBits[0] > 0) {
                        newPrinterState = PrinterState.Error;
                    } else {
                        newPrinterState = PrinterState.Ready;
                    }

                    if (coverStateBits[0] == 1 || coverStateBits[1] == 2) {
                        newCoverState = CoverState.Opened;
                    } else {
                        newCoverState = CoverState.Closed;
                    }

                    if (printerStateBits[0] > 0) {
                        newPaperSensorState |= PaperSensorState.Low;
                    }

                    if (printerStateBits[2] > 0) {
                        newPaperSensorState |= PaperSensorState.Corrupted;
                    }

                    // newPrinterState here is only ever Ready or Error, so the state event is
                    // raised only on a real change.
                    if (PrinterState != newPrinterState || newPrinterState == PrinterState.NotReady)
                        CallPrinterStateChangedEvent = true;

                    PrinterState = newPrinterState;

                    if (CoverState != newCoverState)
                        CallCoverStateChangedEvent = true;

                    CoverState = newCoverState;

                    // newIsPaperFeed is always false in this parser, so the paper-feed flag is
                    // never set here and IsPaperFeed is cleared by every valid frame.
                    if (IsPaperFeed != newIsPaperFeed && newIsPaperFeed)
                        CallPaperFeedEvent = true;

                    IsPaperFeed = newIsPaperFeed;

                    // newErrorType is always NoError here, so this parser never sets
                    // CallErrorEvent and resets ErrorType on every valid frame.
                    if (ErrorType != newErrorType && newErrorType != ErrorType.NoError)
                        CallErrorEvent = true;

                    ErrorType = newErrorType;

                    if (PaperSensorState != newPaperSensorState)
                        CallPaperSensorStateChangedEvent = true;

                    PaperSensorState = newPaperSensorState;
                    // The base method gets null, not the frame, and runs after all the flags above
                    // are set.
                    base.ParseAsbResponce(null);
                }
            }

            
        }

        /// <summary>
        /// Vkp80 models get character code 0x00 and every other product 0x17, before the base
        /// defaults are applied.
        /// </summary>
        protected override void SetDefaultPrintParams() {
            FontSettings.CharacterCode = (byte)(ProductId == (int)CustomTypes.Vkp80_II ||
                                                ProductId == (int)CustomTypes.Vkp80_III
                ? 0x00
                : 0x17);
            base.SetDefaultPrintParams();
        }

        /// <summary>
        /// The length passed is count - offset. Identify calls with offset 0, so all the bytes are
        /// decoded.
        /// </summary>
        private string GetStringFromArray(Encoding encoding, byte[] array, int offset, int count) =>
            new string(encoding.GetChars(array, offset, count - offset));

        /// <summary>
        /// Runs until ExitEvent is signalled. Each pass tries to read one six-byte frame and parse
        /// it. A pass without a parsed frame calls CheckPrinterStatus, and every 11th such pass
        /// also resends DLE_EOT_14. Exceptions from the read or parse are counted, not rethrown.
        /// </summary>
        public override void StatusThreadProc() {
            // counter goes back to 0 on reaching 11, so the byte never wraps.
            byte counter = 0;
            byte[] response = new byte[6];
            while (true) {
                bool responceParsed = false;
                try {
                    if (Printer != null) {
                        int bytesRead = Printer.ReadResponse(response, 0, response.Length);
                        if (bytesRead == response.Length) {
                            ParseAsbResponce(response);
                            responceParsed = true;
                            _countChanizeExceptions = 0;
                        }
                    }
                } catch {

                    // The check comes before the increment, so RecoverPrinter first runs on the 302nd
                    // consecutive failure, when the count is already 301.
                    if (_countChanizeExceptions > MaxCountChanizeExceptions) {
                        RecoverPrinter();
                    }
                    _countChanizeExceptions++;
                }

                // The wait sets the polling interval and is also the exit check; a signalled
                // ExitEvent ends the loop before any fallback request.
                if (ExitEvent.WaitOne(StatusCheckTimeOut, false))
                    break;

                if (!responceParsed) {
                    CheckPrinterStatus();
                    counter++;
                    if (counter > 10) {
                        counter = 0;
                        if (Printer != null) {
                            try {
                                // A PrinterException is only logged; any other exception also
                                // counts toward the reconnect threshold.
                                Printer.SendCommand(PrinterCommands.DLE_EOT_14);
                            } catch (PrinterException e) {
                                Logger.Error(e, "StatusCode: {StatusCode}, Message: {Message}", e.StatusCode, e.Message);
                            } catch (Exception exception) {
                                Logger.Error(exception, exception.Message);
                                _countChanizeExceptions++;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Logs, marks the printer NotReady and closes it. It reopens and reinitialises only if the
        /// state was Ready beforehand, so a printer that was in Error stays closed. An exception
        /// anywhere here leads to the bounded recursive retry.
        /// </summary>
        private void RecoverPrinter() {
            // Captured before RefreshPrinterState overwrites the state with NotReady, so the
            // reopen decision uses the earlier value; a retry keeps the value of the first pass.
            var state = _recoveryState ?? PrinterState;
            try {
                Logger.Error("Ошибка при чтении статуса принтера");
                RefreshPrinterState(PrinterState.NotReady);
                Close();
                if (state == PrinterState.Ready) {
                    Logger.Error("Реинициализация принтера");
                    Open();
                    Init();
                }

                _countChanizeRetries = 0;
                _recoveryState = null;
            } catch (Exception exception) {
                Logger.Error(exception, exception.Message);

                if (_countChanizeRetries < _maxCountChanizeUnExceptions) {
                    _countChanizeRetries++;
                    _recoveryState = state;
                    RecoverPrinter();
                } else {
                    _recoveryState = null;
                }
                
            }
            
        }
    }
}
