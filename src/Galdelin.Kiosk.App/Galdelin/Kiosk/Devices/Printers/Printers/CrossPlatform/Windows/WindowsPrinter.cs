/*
 * Drives a Windows-installed receipt printer along two output paths. When UseCommands is set and
 * the Printer port is open, text and commands become bytes that collect in accumulatingBuffer and
 * are written to the port; otherwise text lines and images are queued in accumulatingStringBuffer
 * and drawn onto a single System.Drawing PrintDocument page sent to the spooler (off Windows, onto a
 * SkiaSharp PDF page handed to the printer's CUPS queue through lp). Print calls
 * normally only queue, while SendCommand or SendString with sendToBuffer false, WriteBuffer and
 * FullCuttingPaper drain the queues, spooler items first and raw bytes second, and then cut.
 * Printer state comes from InstalledPrinter lookups by PrinterName, refreshed by Identify,
 * CheckPrinter and a background thread that Init starts and Dispose stops through exitEvent. The
 * expected call order is construction, Open, Init, printing, then Dispose.
 */
using Interfaces.Printers;
using Interfaces.Printers.Enum;
using PrintersManager.Helpers;
using PrintersManager.Printers;
using PrintersManager.Printers.Other;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.IO.Ports;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Utilities;
using GenCode128 = Utilities.GenCode128;

namespace Galdelin.Kiosk.Devices.Printers.Printers.CrossPlatform.Windows
{
    /// <summary>
    /// Класс управления принтером для ОС Windows.
    /// </summary>
    public class WindowsPrinter : BasePrinter, IWindowsPrinter, IDisposable
    {
        #region Fields

        /// <summary>
        /// Installed-printer record found at construction; it stays null when the name lookup in
        /// the string constructor finds nothing.
        /// </summary>
        private readonly IInstalledPrinter _installed;

        /// <summary>
        /// Background thread running StatusThreadProc; Init creates it once, and Dispose clears it
        /// after the thread has joined.
        /// </summary>
        private Thread statusCodeThread;
        /// <summary>
        /// PrintDocument of the call in progress in PrintViaPrintDocument; that method's finally
        /// block disposes it and sets it back to null.
        /// </summary>
        private PrintDocument _printDocument = null;

        /// <summary>
        /// Синхронизация данных и команд
        /// </summary>
        private ManualResetEvent exitEvent;
        /// <summary>
        /// Created signaled in CommonCtorInit and closed in Dispose; nothing else in this class
        /// waits on or sets it, and the same holds for checkedEvent below.
        /// </summary>
        private AutoResetEvent oneCheckingEvent;
        private ManualResetEvent checkedEvent;
        /// <summary>
        /// Device error byte read by ErrorTypeDescription; within this class only Dispose writes
        /// it, setting it to zero.
        /// </summary>
        private byte errorCode;
        /// <summary>
        /// Set to true by Open whenever the name lookup finds an installed printer.
        /// </summary>
        private bool printerIsDetected;

        #endregion Fields

        #region Properties

        #region Windows Printer

        /// <summary>
        /// Error state copied from the installed-printer record when Open finds the printer
        /// offline.
        /// </summary>
        public ErrorState ErrorState { get; protected set; }

        /// <summary>
        /// Exposes the spooler queue so PrintOtherCommand and PrintPage can drain it; the queue
        /// field is readonly, so callers always see the same instance.
        /// </summary>
        public Queue<object> AccumulatingStringBuffer
        {
            get { return accumulatingStringBuffer; }
        }

        #endregion Windows Printer

        #region Override  Data

        /// <summary>
        /// Maps errorCode to a text: 0x01 and 0x02 have messages, and any other value, including
        /// zero, gives an empty string.
        /// </summary>
        public override string ErrorTypeDescription
        {
            get
            {
                string responseString = string.Empty;
                switch (errorCode)
                {
                    case 0x01:
                        responseString = "Temperature: Head too hot to print";
                        break;

                    case 0x02:
                        responseString = "Rx error";
                        break;

                    default:
                        break;
                }

                return responseString;
            }
        }

        #endregion Override Data

        #region fields Data

        /// <summary>
        /// Содержит набор событий, сохраненных для печати
        /// </summary>
        private readonly Queue<object> accumulatingStringBuffer = new Queue<object>();

        /// <summary>
        /// Raw command bytes collected in command mode by WriteToBuffer and flushed by WriteBuffer,
        /// both under Locker; it starts as, and returns to, a zero-length array rather than null.
        /// </summary>
        private byte[] accumulatingBuffer = new byte[] { };

        #endregion fields Data

        #region Publick Data

        public bool IsWindowsPrinter
        {
            get { return true; }
        }

        public string PrinterName { get; set; }

        public override string PortName { get; set; }

        public string DriverName { get; private set; }

        #endregion Publick Data

        #endregion Properties

        #region Constructors and destructors

        /// <summary>
        /// Builds the wrapper from an installed printer that has already been found;
        /// RefreshPrinterState uses this constructor to take a state snapshot. A null argument
        /// throws ArgumentNullException before any state is set.
        /// </summary>
        public WindowsPrinter(IInstalledPrinter installedPrinter)
        {
            _installed = installedPrinter ?? throw new ArgumentNullException(nameof(installedPrinter));
            CommonCtorInit();
            InitializeFromInstalled(_installed);
        }

        /// <summary>
        /// Looks the printer up by name. If it is not installed, a placeholder record with empty
        /// port and driver names is used so the object can still be created, and Open later throws
        /// NotInstalled unless a port is already open. A null, empty or whitespace name throws
        /// ArgumentException.
        /// </summary>
        public WindowsPrinter(string printerName = "Generic / Text Only")
        {
            accumulatingStringBuffer = new Queue<object>();
            accumulatingBuffer = new byte[] { };

            if (string.IsNullOrWhiteSpace(printerName))
            {
                throw new ArgumentException("Printer name must be provided", nameof(printerName));
            }

            var query = InstalledPrinter.GetPrinter(printerName);

            if (query != null)
            {
                _installed = query;
            }

            // The placeholder only feeds InitializeFromInstalled; _installed itself stays null.
            var ip = _installed ?? new InstalledPrinter
            {
                Name = printerName,
                PortName = string.Empty,
                DriverName = string.Empty
            };

            InitializeFromInstalled(ip);
            CommonCtorInit();
        }
        /// <summary>
        /// Общая среда существа класса
        /// </summary>
        private void CommonCtorInit()
        {
            // A new instance starts Ready, paper sensor NearEnd and cover closed. The name
            // constructor runs this after InitializeFromInstalled (Open reads the state anew); the
            // snapshot constructor runs it before, so the snapshot keeps the installed printer's
            // state (Error when offline).
            PrinterState = PrinterState.Ready;
            PaperSensorState = PaperSensorState.NearEnd;
            CoverState = CoverState.Close;

            // Code page 1251 is used by PrintText for ToPrintable and for converting text to
            // printer bytes, and by SendImage for text items; on .NET, GetEncoding(1251) throws
            // unless the code-pages encoding provider has been registered.
            Encoding = System.Text.Encoding.GetEncoding(1251);

            DefaultEncoding = System.Text.Encoding.GetEncoding(1251);

            // exitEvent is the stop signal for StatusThreadProc; because it is manual-reset, it
            // stays set once set and the loop cannot miss it.
            exitEvent = new ManualResetEvent(false);
            oneCheckingEvent = new AutoResetEvent(true);
            checkedEvent = new ManualResetEvent(false);

            // Captures the SynchronizationContext that is current at construction, so callbacks
            // posted through AsyncOperation run on that context when one exists.
            AsyncOperation = AsyncOperationManager.CreateOperation(null);

            // Обертка для методов обратного вызова событий

            OnPrinterStateChangedSendCallback = OnPrinterStateChangedCallback;
            OnCoverStateChangedSendCallback = OnCoverStateChangedCallback;
            OnPaperSensorStateChangedSendCallback = OnPaperSensorStateChangedCallback;
            OnErrorSendCallback = OnErrorCallback;
            OnPaperFeedSendCallback = OnPaperFeedCallback;
        }

        #endregion Constructors and destructors

        #region Windows Public Methods

        /// <summary>
        /// Returns true as soon as the Printer port is open, first trying once to open it and
        /// ignoring any failure. Otherwise it falls back to the spooler's view and returns true
        /// only if the printer is installed and not offline. A refresh of the cached states runs
        /// first, and any exception, including one from that refresh, yields false.
        /// </summary>
        public override bool Identify()
        {
            try
            {
                RefreshPrinterState(PrinterState);

                // 1) Быстрый путь: если порт открыт — считаем это достаточным для Identify
                if (Printer != null && !Printer.IsOpen)
                {
                    try { Printer.OpenPort(); } catch { }
                }

                if (Printer != null && Printer.IsOpen)
                {
                    // порт открыт — принтер сконфигурен
                    return Printer.IsOpen;
                }

                var installed = InstalledPrinter.GetPrinter(PrinterName);

                if (installed != null)
                {
                    return installed.IsOffline == false;
                }

                return false; // если не удалось определить – нельзя использовать
            }
            catch (Exception ex)
            {
                _log?.Error(ex, "Identify failed");
                return false;
            }

        }

        #endregion Windows Public Methods

        #region Override Methods

        /// <summary>
        /// Copies name, port and driver from the record; ModelName gets the printer name here, and
        /// Open later replaces it with the driver name. A null record leaves everything unchanged.
        /// </summary>
        private void InitializeFromInstalled(IInstalledPrinter installed)
        {
            if (installed == null)
            {
                return;
            }

            PrinterName = installed.Name;
            PortName = installed.PortName;
            DriverName = installed.DriverName;
            ModelName = installed.Name;
            PrinterState = installed.IsOffline ? PrinterState.Error : PrinterState.Ready;
        }

        /// <summary>
        /// Re-reads the installed record on every call. Offline: sets ComunicationFailure and the
        /// record's ErrorState, then moves to Error and logs only on that transition, so repeated
        /// calls while offline log once. Online: tries the port if it is not open, then goes Ready
        /// and takes port and driver from the record. Not installed: throws NotInstalled unless a
        /// port is already open, in which case exitEvent is rearmed.
        /// </summary>
        public override void Open()
        {
            var installed = InstalledPrinter.GetPrinter(PrinterName);

            if (installed != null)
            {
                printerIsDetected = true;

                if (installed.IsOffline)
                {
                    const PrinterState state = PrinterState.Error;
                    ErrorType = ErrorType.ComunicationFailure;
                    ErrorState = installed.ErrorState;

                    if (PrinterState != state)
                    {
                        PrinterState = state;

                        _log.Error("Printer changed state: {0} - {1} - {2}",
                            installed.PrinterStatus, installed.ExtendedPrinterStatus, installed.PrinterState);
                    }
                }
                else
                {
                    //Если порт еще не открыт, то попытка открыть стандартный порт принтера, иначе он уже открыт!
                    if (!IsOpen)
                    {
                        // Reached only while IsOpen is false; a blank port name makes the attempt
                        // return at once.
                        TryOpenPortFromPortName(installed.PortName);
                    }

                    PrinterState = PrinterState.Ready;
                    PortName = installed.PortName;
                    ModelName = installed.DriverName;
                }

            }
            else
            {
                if (!IsOpen)
                {
                    ModelName = string.Empty;
                    throw new PrinterException(StatusCode.NotInstalled);
                }

                // A closed handle cannot be reset, so a fresh unsignaled event replaces it; either
                // way StatusThreadProc will wait again instead of exiting at once.
                if (!exitEvent.SafeWaitHandle.IsClosed)
                {
                    exitEvent.Reset();
                }
                else
                {
                    exitEvent = new ManualResetEvent(false);
                }
            }
        }

        /// <summary>
        /// Pushes default print parameters to the device, then starts the status thread only on the
        /// first call; later calls only reset the parameters.
        /// </summary>
        public override void Init()
        {
            ResetPrintParams();

            // если еще не было создано, то:
            if (statusCodeThread == null)
            {
                //Запуск параллельного потока управления состоянием
                statusCodeThread = new Thread(StatusThreadProc)
                {
                    Name = nameof(WindowsPrinter)
                };

                // STA is requested only on Windows, because SetApartmentState throws
                // PlatformNotSupportedException on other platforms.
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    statusCodeThread.SetApartmentState(ApartmentState.STA);
                }

                statusCodeThread.Start();
            }
        }

        /// <summary>
        /// Both calls come from the base class; this order sets the values before sending them.
        /// </summary>
        public void ResetPrintParams()
        {
            SetDefaultPrintParams();
            SendPrintParams();
        }

        /// <summary>
        /// Null becomes empty, the text is passed through ToPrintable for the current Encoding, and
        /// tabs become three spaces. Then command mode re-encodes the text and adds it to the byte
        /// buffer, while spooler mode splits it into queued string items. Nothing is printed here;
        /// output happens when a queue is flushed.
        /// </summary>
        public override void PrintText(string text, bool lineFeed)
        {
            if (string.IsNullOrEmpty(text))
            {
                text = string.Empty;
            }

            text = text.ToPrintable(Encoding);
            text = text.Replace("\t", "   ");//заменяем табуляцию

            //Если есть USB порт и печать в режиме команд, то отправляем данные в принтер
            if (UseCommands && Printer != null && Printer.IsOpen)
            {
                // C# strings are UTF-16, so the Unicode bytes are converted to the printer
                // Encoding; characters that encoding lacks are replaced by its fallback character.
                var oldEncoding = Encoding.Unicode;  // по умолчанию C#-строка в UTF-16 (Unicode)
                var bytes = oldEncoding.GetBytes(text);
                var converted = System.Text.Encoding.Convert(oldEncoding, Encoding, bytes);

                // sendToBuffer true appends to accumulatingBuffer via WriteToBuffer, so the bytes
                // reach the port only on a later flush.
                SendCommand(converted, sendToBuffer: true);
                if (lineFeed)
                {
                    SendCommand(Encoding.GetBytes(Environment.NewLine), sendToBuffer: true);
                }

                return;
            }

            // indxold marks the start of the text not yet queued, and each CRLF found closes one
            // segment. Example: "A\r\nB" queues "A" with style 0, then a newline item, then "B"
            // with style 1.
            var indxold = 0;
            var indx = 0;

            #region печать для PrintDocument

            var s = string.Empty;
            while ((indx = text.IndexOf("\r\n", indxold, StringComparison.Ordinal)) != -1)
            {
                s = text.Substring(indxold, indx - indxold);
                indxold = indx + 2;
                if (!string.IsNullOrEmpty(s))
                {
                    // Segments followed by a CRLF are queued with style 0, which PrintPage draws
                    // in regular style.
                    FontSettings.Bold = false;

                    SendString(s, styleType: FontSettings.Bold ? 1 : 0, sendToBuffer: true, cuttPaper: true);
                }

                SendString(Environment.NewLine, sendToBuffer: true, cuttPaper: true);
            }

            s = text.Substring(indxold);
            if (!string.IsNullOrEmpty(s))
            {
                // The text after the last CRLF is queued with style 1, which PrintPage draws bold;
                // text with no CRLF at all takes only this path.
                FontSettings.Bold = true;

                SendString(s, styleType: FontSettings.Bold ? 1 : 0, sendToBuffer: true, cuttPaper: true);
            }

            #endregion

            // An empty text with lineFeed set queues only this newline item.
            if (lineFeed)
            {
                SendString(Environment.NewLine, sendToBuffer: true, cuttPaper: true);
            }
        }

        #endregion Override Methods

        #region Override print Methods

        /// <summary>
        /// Command mode hands the bitmap to the base-class printing and returns silently if no
        /// Printer exists. Otherwise a null image is ignored, and the image is scaled to _maxWidth,
        /// converted to a System.Drawing Bitmap and queued for the spooler page without a cut.
        /// </summary>
        protected override void PrintBitImage(SkiaSharp.SKBitmap image)
        {
            //  в режиме команд — печатаем через базовый класс, иначе в буффер

            if (UseCommands)
            {
                if (Printer == null)
                {
                    return;
                }

                base.PrintBitImage(image);

            }
            else
            {
                if (image == null)
                {
                    return;
                }

                var bmp = image.ResizeBitmap(_maxWidth);
                // Off Windows System.Drawing does not run: the queue keeps a copy of the SKBitmap
                // (the caller may dispose its image), which PrintViaCups draws.
                object bitmap = OperatingSystem.IsWindows() ? bmp.ToBitmap() : bmp.Copy();
                SendImage(bitmap, sendToBuffer: true, cuttPaper: false);
            }
        }

        /// <summary>
        /// Same split as PrintBitImage: in command mode even a null image is passed to the base
        /// method, while in spooler mode null is ignored.
        /// </summary>
        protected override void PrintRasterImage(SkiaSharp.SKBitmap image = null)
        {
            //  в режиме команд — печатаем через базовый класс, иначе в буффер

            if (UseCommands)
            {
                if (Printer == null)
                {
                    return;
                }

                base.PrintRasterImage(image);

            }
            else
            {
                if (image == null)
                {
                    return;
                }

                var bmp = image.ResizeBitmap(_maxWidth);
                // Off Windows System.Drawing does not run: the queue keeps a copy of the SKBitmap
                // (the caller may dispose its image), which PrintViaCups draws.
                object bitmap = OperatingSystem.IsWindows() ? bmp.ToBitmap() : bmp.Copy();
                SendImage(bitmap, sendToBuffer: true, cuttPaper: false);
            }
        }

        /// <summary>
        /// Does nothing unless the printer is Ready. Command mode writes the barcode at once
        /// through SendCommand with sendToBuffer false, which first flushes queued output.
        /// Otherwise the Code128 image goes through PrintImage when PrinterTextAsImage is set, or
        /// straight onto its own spooler page when it is not.
        /// </summary>
        public override void PrintBarcode(string text)
        {
            if (PrinterState != PrinterState.Ready)
            {
                return;
            }

            if (UseCommands && Printer != null && Printer.IsOpen)
            {
                // The payload is one length byte followed by the ASCII text, with non-ASCII
                // characters replaced. Example: "ABC" gives four bytes: 3, 'A', 'B', 'C'. The byte
                // cast keeps only the low eight bits of the length, and a null text makes GetBytes
                // throw.
                var textbytes = Encoding.ASCII.GetBytes(text);
                var barcodedata = new byte[textbytes.Length + 1];
                var indxi = 1;
                foreach (var item in textbytes)
                {
                    barcodedata[indxi] = item;
                    indxi++;
                }

                barcodedata[0] = (byte)(barcodedata.Length - 1);

                SendCommand(new byte[] { 0x1B, 0x6B, 0x48 }, barcodedata, sendToBuffer: false);  // Code128

                return;
            }

            // Off Windows, where PrintDocument does not run, the barcode is queued as an image too.
            if (PrinterTextAsImage || !OperatingSystem.IsWindows())
            {
                // maxWidth caps the rendered barcode width at _maxWidth, and the text is placed
                // before the bars and centered.
                using (var img = GenCode128.Code128Rendering.GetBarcode128AsImage(text, beforeText: true, align: AlignType.Center, dpi: 90f, scale: 0.15f, maxWidth: _maxWidth))
                {
                    PrintImage(img);
                }
            }
            else
            {
                using (var skBmp = GenCode128.Code128Rendering.GetBarcode128AsImage(text, beforeText: true, align: AlignType.Center, dpi: 90f, scale: 0.15f, maxWidth: _maxWidth))
                {
                    if (skBmp == null)
                    {
                        return;
                    }

                    // This draws on its own page immediately, so the barcode comes out ahead of
                    // any items still waiting in the spooler queue.
                    PrintViaPrintDocument((g) =>
                    {
                        using (var bmp = PrintersManager.Helpers.PrinterHelpers.SKBitmapToBitmap(skBmp))
                        {
                            g.DrawImage(bmp, 0, 0);
                        }
                    });
                }
            }
        }

        #endregion Override print Methods

        #region Print and Send Methods

        /// <summary>
        /// Ends a receipt only while Ready. In command mode with CuttAfterPrint it feeds, cuts and
        /// feeds again, and the cut goes out through SendCommand with sendToBuffer false, so both
        /// queues are flushed first; without CuttAfterPrint only the byte buffer is flushed.
        /// Spooler mode prints the queued items as one page through SendString, which cuts only
        /// when CuttAfterPrint is set and the port is open.
        /// </summary>
        public override void FullCuttingPaper()
        {
            if (PrinterState != PrinterState.Ready)
            {
                return;
            }

            if (UseCommands)
            {
                if (CuttAfterPrint)
                {
                    BottomPaddingFeedPaper();
                    SendCommand(CuttCommand, sendToBuffer: false);
                    TopPaddingFeedPaper();
                }
                else
                {
                    WriteBuffer();
                }
            }
            else
            {
                SendString(string.Empty, sendToBuffer: false);
            }
        }

        /// <summary>
        /// Refreshes the cached states from the spooler and reports whether the printer is Ready
        /// afterwards.
        /// </summary>
        public override bool CheckPrinter()
        {
            RefreshPrinterState(PrinterState);

            var retVal = (PrinterState == PrinterState.Ready);

            return retVal;
        }

        /// <summary>
        /// exitEvent is set and the status thread joined first, whether or not a port is open (a
        /// printer of the spooler or of CUPS has none), so no status poll runs during or after
        /// closing. The rest of the teardown runs only if IsOpen: states are reset, the serial
        /// port is released with errors ignored, and the identity fields are cleared. The base
        /// Dispose runs either way, and the two check events are closed in finally even if a step
        /// above throws.
        /// </summary>
        public override void Dispose()
        {
            try
            {
                //Убиваем дочерние потоки
                if ((statusCodeThread != null) && statusCodeThread.IsAlive)
                {
                    exitEvent?.Set();
                    // Join returns once any refresh already running finishes, because WaitOne
                    // returns immediately after exitEvent is set.
                    statusCodeThread.Join();
                    statusCodeThread = null;
                }

                //если открыть то закрываем
                if (IsOpen)
                {
                    Close();
                    SetDefaultPrinterStates();
                    try
                    {
                        SerialPortManager.ReleasePort(this.PortName);
                    }
                    catch
                    {
                    }

                    errorCode = 0x00;
                    FirmwareVersion = string.Empty;
                    ManufacturerName = string.Empty;
                    SerialNumber = string.Empty;
                    ModelName = string.Empty;
                }

                base.Dispose();
            }
            finally
            {
                try { oneCheckingEvent?.Close(); } catch { }
                try { checkedEvent?.Close(); } catch { }
            }
        }

        /// <summary>
        /// With sendToBuffer true, data of any type is only queued for a later spooler page.
        /// Otherwise command mode sends it by type: SKBitmap or Bitmap through base image printing,
        /// byte[] raw to the port, anything else as its ToString text in the printer Encoding, and
        /// then it optionally feeds and cuts. Without command mode the item is drawn on a spooler
        /// page. Any failure is logged and rethrown as PrinterException with StatusCode.NoPaper.
        /// </summary>
        public virtual void SendImage(object data, bool sendToBuffer, bool cuttPaper = true)
        {
            if (sendToBuffer)
            {
                accumulatingStringBuffer.Enqueue(data);
                return;
            }

            try
            {
                // пробуем команды
                if (UseCommands && (Printer != null && Printer.IsOpen))
                {
                    var skBitmap = data as SkiaSharp.SKBitmap;
                    if (skBitmap != null)
                    {
                        base.PrintImage(skBitmap);
                    }
                    else if (data is Bitmap bmp)
                    {
                        // Конвертируем основной Bitmap в SKBitmap и печатаем через ESC/POS
                        using (var sk = SkiaSharp.SKBitmap.FromImage(SkiaSharp.SKImage.FromBitmap(PrintersManager.Helpers.PrinterHelpers.BitmapToSKBitmap_Simple(bmp))))
                        {
                            base.PrintImage(sk);
                        }
                    }
                    else if (data is byte[] b)
                    {
                        // сырые ESC/POS-байты
                        WriteToPrinter(b, b.Length);
                    }
                    else
                    {
                        // текст/команда — просто отправляем в принтер
                        var s = data?.ToString() ?? string.Empty;
                        var bbuf = Encoding.GetBytes(s);
                        Printer.SendCommand(bbuf, null);
                    }

                    // отрезаем бумагу
                    if (cuttPaper && CuttAfterPrint)
                    {
                        // Cut errors are swallowed, so an image that has already printed is not
                        // reported as a failure.
                        try
                        {
                            BottomPaddingFeedPaper();
                            SendCommand(CuttCommand, sendToBuffer: false);
                            TopPaddingFeedPaper();
                        }
                        catch
                        {
                        }
                    }

                    return;
                }

                // Spooler path: images are drawn at the top-left of the visible area, shrunk with
                // FitIntoArea but never enlarged, and other data is drawn as Tahoma text.
                PrintViaPrintDocument((g) =>
                {
                    if (data is SkiaSharp.SKBitmap sk)
                    {
                        using (var bmp = PrintersManager.Helpers.PrinterHelpers.SKBitmapToBitmap(sk))
                        {
                            if (bmp != null)
                            {
                                var targetArea = g.VisibleClipBounds;
                                var r = FitIntoArea(bmp.Width, bmp.Height, (int)targetArea.Width, (int)targetArea.Height);
                                g.DrawImage(bmp, r);
                            }
                        }
                    }
                    else if (data is Bitmap bmp)
                    {
                        var targetArea = g.VisibleClipBounds;
                        var r = FitIntoArea(bmp.Width, bmp.Height, (int)targetArea.Width, (int)targetArea.Height);
                        g.DrawImage(bmp, r);
                    }
                    else
                    {
                        // fallback: текст или строковое представление
                        using (var font = new Font(@"Tahoma", FontSettings.CharSize))
                        {
                            var s = data?.ToString() ?? string.Empty;
                            // The 2000-unit height bounds the layout rectangle, and DrawString
                            // clips text that falls outside it.
                            g.DrawString(s, font, Brushes.Black, new RectangleF(0, 0, MaxImageWidth, 2000));
                        }
                    }
                });

                // отрезаем бумагу, если порт принтера открыт
                if (cuttPaper && CuttAfterPrint)
                {
                    // The cut is written straight to the port, so it happens only when the port is
                    // open; errors from it are ignored.
                    if (Printer != null && Printer.IsOpen)
                    {
                        try { WriteToPrinter(CuttCommand, CuttCommand.Length); } catch { }
                    }
                }

            }
            catch (Exception ex)
            {
                _log?.Error(ex, "SendImage failed");
                throw new PrinterException(StatusCode.NoPaper);
            }
        }

        /// <summary>
        /// Scales an image uniformly to fit maxW by maxH without enlarging it, anchored at 0,0.
        /// Example: 600x300 into 400x1000 gives scale min(0.667, 3.33) = 0.667, so 400x200; 200x100
        /// into the same area would scale by 2, is capped at 1 and stays 200x100. A non-positive
        /// image size gives an empty rectangle.
        /// </summary>
        private System.Drawing.Rectangle FitIntoArea(int imgW, int imgH, int maxW, int maxH)
        {
            if (imgW <= 0 || imgH <= 0) return new System.Drawing.Rectangle(0, 0, 0, 0);
            var scale = Math.Min((float)maxW / imgW, (float)maxH / imgH);
            if (scale > 1f) scale = 1f;
            var w = (int)(imgW * scale);
            var h = (int)(imgH * scale);
            return new System.Drawing.Rectangle(0, 0, w, h);
        }

        /// <summary>
        /// Prints one page on the printer named PrinterName through StandardPrintController, which
        /// shows no progress dialog, and calls paintAction with that page's Graphics. If the
        /// spooler does not accept the printer settings, paintAction is skipped and
        /// PrintOtherCommand runs instead, unless the call comes from PrintOtherCommand itself
        /// (otherCommand false), which then prints nothing. Failures are logged and rethrown as
        /// PrinterException(NoPaper), and the document is disposed in finally.
        /// </summary>
        private void PrintViaPrintDocument(Action<Graphics> paintAction, bool otherCommand = true)
        {
            try
            {
                _printDocument = new PrintDocument();
                _printDocument.PrinterSettings.PrinterName = PrinterName;
                _printDocument.PrintController = new StandardPrintController();
                _printDocument.PrintPage += (s, e) =>
                {
                    paintAction(e.Graphics);
                    // Setting HasMorePages to false ends every call after one page, so all content
                    // must fit on that page.
                    e.HasMorePages = false;
                };

                if (!_printDocument.PrinterSettings.IsValid)
                {
                    if (otherCommand) PrintOtherCommand();
                    return;
                }

                _printDocument.Print();
            }
            catch (Exception ex)
            {
                _log.Error(ex, ex.Message);
                throw new PrinterException(StatusCode.NoPaper);
            }
            finally
            {
                _printDocument?.Dispose();
                _printDocument = null;
            }
        }

        /// <summary>
        /// Drains the whole spooler queue onto one page, stacking items from the top. Text items
        /// ignore their style code, each newline item adds one font height, and images are drawn at
        /// their own size at the left edge. A null entry ends the page early, and items of other
        /// types are dequeued and dropped.
        /// </summary>
        private void PrintOtherCommand()
        {
            PrintViaPrintDocument((g) =>
            {
                var lineHeight = 0f;
                using (var font = new Font(@"Tahoma", FontSettings.CharSize))
                {
                    while (AccumulatingStringBuffer.Count > 0)
                    {
                        var s = AccumulatingStringBuffer.Dequeue();

                        if (s == null) break;

                        if (s is string[] s1 && s1 != null)
                        {
                            var text = s1[0];
                            if (text != Environment.NewLine)
                            {
                                g.DrawString(text, font, Brushes.Black, new RectangleF(0, lineHeight, MaxImageWidth, 2000));
                                var textSize = g.MeasureString(text, font);
                                lineHeight += textSize.Height;
                            }
                            else
                            {
                                lineHeight += font.Height;
                            }
                        }
                        else if (s is Bitmap img)
                        {
                            g.DrawImage(img, 0, lineHeight);
                            lineHeight += img.Height;
                        }
                        else if (s is SkiaSharp.SKBitmap skImg)
                        {
                            using (var bmp = PrintersManager.Helpers.PrinterHelpers.SKBitmapToBitmap(skImg))
                            {
                                g.DrawImage(bmp, 0, lineHeight);
                                lineHeight += bmp.Height;
                            }
                        }
                    }
                }

            }, otherCommand: false);

        }

        /// <summary>
        /// Метод отсылки на печать команд и текста
        /// </summary>
        /// <param name="command"> The command.</param>
        /// <param name="data">    The data.</param>
        public virtual void SendCommand(byte[] command, byte[] data = null, bool sendToBuffer = true)
        {
            // A null command is rejected; data may be null or empty, in which case only the
            // command bytes are sent.
            if (command == null)
            {
                throw new PrinterException(StatusCode.CommandIsEmpty);
            }

            // Command and data are joined into one message. Example: a 3-byte command with a
            // 4-byte payload gives a 7-byte message, with the data starting at index 3.
            int dataLen = (data == null) ? 0 : data.Length;
            int commandLen = command.Length;
            int messageLen = commandLen + dataLen;

            var message = new byte[messageLen];
            Buffer.BlockCopy(command, 0, message, 0, commandLen);
            if (dataLen > 0)
            {
                Buffer.BlockCopy(data, 0, message, commandLen, dataLen);
            }

            // Buffered commands wait in accumulatingBuffer until the next WriteBuffer.
            if (sendToBuffer)
            {
                WriteToBuffer(message, messageLen);
            }
            else
            {
                //Формируем буффер
                if (accumulatingStringBuffer.Count != 0)
                {
                    // Immediate sends keep output order: queued spooler items print first with no
                    // cut, then buffered bytes, then this message.
                    SendString(string.Empty, sendToBuffer: false, cuttPaper: false);
                }

                WriteBuffer();
                WriteToPrinter(message, messageLen);
            }
        }

        /// <summary>
        /// Метод отсылки на печать
        /// </summary>
        public virtual void SendString(string data, int styleType = 0, bool sendToBuffer = true, bool cuttPaper = true)
        {
            // Buffered text is stored with its style code as an invariant-culture string: 0
            // regular, 1 bold, 2 italic, 3 underline. PrintPage reads the code back with
            // int.Parse.
            if (sendToBuffer)
            {
                accumulatingStringBuffer.Enqueue(new string[] { data, styleType.ToString(System.Globalization.CultureInfo.InvariantCulture) });
            }
            else
            {
                // The data argument is not printed on this path. The call prints whatever is
                // queued, through PrintPage, which is why callers pass an empty string to flush.
                try
                {
                    if (!OperatingSystem.IsWindows())
                    {
                        PrintViaCups();
                        return;
                    }

                    var pd = new PrintDocument();
                    pd.PrintPage += PrintPage;

                    #region окольные пути печати

                    pd.PrinterSettings.PrinterName = PrinterName;
                    pd.PrintController = new StandardPrintController();

                    // In spooler mode, printer settings the spooler does not accept send the call
                    // to PrintOtherCommand; in command mode the call returns without printing, and
                    // the queue keeps its items.
                    if (!UseCommands && !pd.PrinterSettings.IsValid)
                    {
                        PrintOtherCommand();
                        return;
                    }

                    if (!pd.PrinterSettings.IsValid) return;

                    pd.Print();

                    // The cut goes through WriteToPrinter, which does nothing and returns false
                    // when the port is not open.
                    if (cuttPaper && CuttAfterPrint)
                    {
                        WriteToPrinter(CuttCommand, CuttCommand.Length);
                    }

                    #endregion окольные пути печати
                }
                catch (Exception ex)
                {
                    _log.Error(ex, ex.Message);
                    throw new PrinterException(StatusCode.NoPaper);
                }
            }
        }

        /// <summary>
        /// Off Windows, where PrintDocument does not run, the queue goes to the printer's CUPS queue:
        /// the items are laid out as PrintPage lays them (text runs on along the line, a newline
        /// moves down a line, an image starts at the cursor, shrunk to the width, and ends its line)
        /// on one PDF page drawn with SkiaSharp, in the units of the driver's own receipt images
        /// (MaxImageWidth across, the font size at 96 dpi), and the file is handed to
        /// InstalledPrinter.Print, which runs lp.
        /// </summary>
        private void PrintViaCups()
        {
            float width = MaxImageWidth, x = _defautOffsetX, y = 0, size = FontSettings.CharSize * 96f / 72f, lineHeight = size * 1.2f;
            using var recorder = new SkiaSharp.SKPictureRecorder();
            var canvas = recorder.BeginRecording(new SkiaSharp.SKRect(0, 0, width, 100000));
            using var paint = new SkiaSharp.SKPaint { Color = SkiaSharp.SKColors.Black, IsAntialias = true };
            using var regular = new SkiaSharp.SKFont(SkiaSharp.SKTypeface.FromFamilyName("Tahoma"), size);
            using var bold = new SkiaSharp.SKFont(SkiaSharp.SKTypeface.FromFamilyName("Tahoma", SkiaSharp.SKFontStyle.Bold), size);

            while (AccumulatingStringBuffer.Count > 0)
            {
                var item = AccumulatingStringBuffer.Dequeue();
                if (item is string[] text)
                {
                    var font = text[1] == "1" ? bold : regular;
                    var lines = text[0].Split('\n');
                    for (var i = 0; i < lines.Length; i++)
                    {
                        if (i > 0)
                        {
                            y += lineHeight;
                            x = _defautOffsetX;
                        }

                        var line = lines[i].TrimEnd('\r');
                        canvas.DrawText(line, x, y - font.Metrics.Ascent, font, paint);
                        x += font.MeasureText(line);
                    }
                }
                else if (item is SkiaSharp.SKBitmap image)
                {
                    var scale = Math.Min(1f, (width - x) / image.Width);
                    canvas.DrawBitmap(image, SkiaSharp.SKRect.Create(x, y, image.Width * scale, image.Height * scale));
                    y += image.Height * scale;
                    x = _defautOffsetX;
                    image.Dispose();
                }
            }

            using var picture = recorder.EndRecording();
            var path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "receipt-" + Guid.NewGuid().ToString("N") + ".pdf");
            using (var stream = System.IO.File.Create(path))
            using (var document = SkiaSharp.SKDocument.CreatePdf(stream))
            {
                document.BeginPage(width, y + lineHeight).DrawPicture(picture);
                document.EndPage();
                document.Close();
            }

            InstalledPrinter.Print(PrinterName, path);
        }

        /// <summary>
        /// Lays the queued items out on a single page with two cursors, lineOffsetX across and
        /// lineHeight down. Text items with no newline between them continue on the same line one
        /// after another. A newline item moves down by lineCount line heights and back to
        /// _defautOffsetX, and an image starts at the cursor and moves it down to a new line. A
        /// null entry ends the page, and other item types are dropped.
        /// </summary>
        private void PrintPage(object sender, PrintPageEventArgs e)
        {
            var font = new Font(@"Tahoma", FontSettings.CharSize);

            var lineHeight = 0f;
            float lineOffsetX = _defautOffsetX;
            var lineCount = 1;
            var lineHeightTrue = font.Height;

            // The width is the printable width less _offsetMarginRight and 15; the height is
            // float.MaxValue, so the layout never breaks to a new page.
            var rect = new RectangleF(e.MarginBounds.Location, e.MarginBounds.Size);
            rect.Size = new SizeF(e.PageSettings.PrintableArea.Width - _offsetMarginRight - 15, float.MaxValue);

            e.HasMorePages = false;

            while (AccumulatingStringBuffer.Count > 0)
            {
                var s = AccumulatingStringBuffer.Dequeue();

                if (s == null) break;

                if (s is string[] s1)
                {
                    var text = s1[0];

                    // Each item gets a new Font derived from the previous one with only the chosen
                    // style, so styles do not combine: bold followed by italic gives italic only.
                    switch (int.Parse(s1[1]))
                    {
                        case 1:
                            font = new Font(font, FontStyle.Bold);
                            break;

                        case 2:
                            font = new Font(font, FontStyle.Italic);
                            break;

                        case 3:
                            font = new Font(font, FontStyle.Underline);
                            break;

                        default:
                            font = new Font(font, FontStyle.Regular);
                            break;
                    }

                    if (text != Environment.NewLine)
                    {
                        // maxWidth is the room left on the current line, at least 1. MeasureString
                        // with GenericTypographic returns the wrapped size and reports in
                        // linesFilled how many lines the text takes at that width.
                        int charactersFitted;
                        int linesFilled;

                        //Вычисляем текущую ширину строки из заданого отступа
                        var maxWidth = rect.Size.Width - lineOffsetX > 0 ? rect.Size.Width - lineOffsetX : 1; // если 0 — пусть будет 1 пиксель

                        // Этот метод позволяет измерять сколько мы можем вобщей сложности вместить строк aka (charactersFitted param)
                        var textSize = e.Graphics.MeasureString(text, font, new SizeF(maxWidth, rect.Size.Height), StringFormat.GenericTypographic, out charactersFitted, out linesFilled);

                        /*Если высота строки больше высоты/размера шрифта на странице И  установлен отступ от левого края,
                        Тогда напечатать фразу: на новой строке и без начального отступа*/
                        if (Math.Ceiling(textSize.Height) > font.Height * 2 && lineOffsetX > _defautOffsetX)
                        {
                            // An item that starts mid-line and would be taller than two font
                            // heights moves to the next line at the left offset. Its leading
                            // spaces are dropped, and it is measured again at full width.
                            lineHeight += (lineCount * lineHeightTrue);
                            lineOffsetX = _defautOffsetX;
                            text = text.TrimStart();

                            maxWidth = rect.Size.Width - lineOffsetX > 0 ? rect.Size.Width - lineOffsetX : 1; // если 0 — пусть будет 1 пиксель
                            textSize = e.Graphics.MeasureString(text, font, new SizeF(maxWidth, rect.Size.Height), StringFormat.GenericTypographic, out charactersFitted, out linesFilled);
                        }

                        rect.Location = new PointF(lineOffsetX, lineHeight);
                        e.Graphics.DrawString(text, font, Brushes.Black, rect, StringFormat.GenericTypographic);

                        // After a wrapped item the cursor stays on that item's last line, and a
                        // following newline adds one more line height. Example: an item filling 3
                        // lines adds 2 line heights here and leaves lineCount at 1, so a newline
                        // item after it puts the next text 3 lines below where this item started.
                        if (linesFilled > 1)
                        {
                            lineHeight += (linesFilled - 1) * lineHeightTrue;
                            lineCount = 1;
                        }
                        else
                        {
                            lineCount = linesFilled;
                        }

                        // lineOffsetX then points past the text so the next item follows on the
                        // same line. For a wrapped item this is the measured width of the whole
                        // block, not of its last line.
                        lineOffsetX += textSize.Width;
                    }
                    else
                    {
                        lineHeight += (lineCount * lineHeightTrue);
                        lineOffsetX = _defautOffsetX;
                    }
                }
                else if (s is Bitmap img)
                {
                    // Images shrink uniformly only when they exceed the space right of the cursor
                    // or below it. Because rect.Height is float.MaxValue, the width limit is the
                    // one that applies. Example: 300 units free and a 600x200 image give scale 0.5
                    // and a 300x100 drawing.
                    var availableWidth = rect.Width - lineOffsetX;
                    var availableHeight = rect.Height - lineHeight;
                    var targetWidth = img.Width;
                    var targetHeight = img.Height;

                    if (img.Width > availableWidth || img.Height > availableHeight)
                    {
                        var scale = Math.Min(availableWidth / img.Width, availableHeight / img.Height);
                        targetWidth = (int)(img.Width * scale);
                        targetHeight = (int)(img.Height * scale);
                    }

                    var drawRect = new Rectangle((int)lineOffsetX, (int)lineHeight, targetWidth, targetHeight);
                    e.Graphics.DrawImage(img, drawRect);

                    lineHeight += targetHeight;
                    lineOffsetX = _defautOffsetX;
                }
                else if (s is SkiaSharp.SKBitmap skImg)
                {
                    // SKBitmap items are converted and drawn at their native size, without the
                    // width check applied to Bitmap items.
                    using (var bmp = PrintersManager.Helpers.PrinterHelpers.SKBitmapToBitmap(skImg))
                    {
                        e.Graphics.DrawImage(bmp, new PointF(lineOffsetX, lineHeight));

                        lineHeight += bmp.Height;
                        lineOffsetX = _defautOffsetX;
                    }
                }
            }
        }

        /// <summary>
        /// Appends by allocating a new array of the combined length and copying both parts into it.
        /// Example: 10 buffered bytes plus a 7-byte message give a new 17-byte array.
        /// </summary>
        private void WriteToBuffer(byte[] msg, int len)
        {
            lock (Locker)
            {
                var result = new byte[accumulatingBuffer.Length + len];
                Buffer.BlockCopy(accumulatingBuffer, 0, result, 0, accumulatingBuffer.Length);
                Buffer.BlockCopy(msg, 0, result, accumulatingBuffer.Length, len);
                accumulatingBuffer = result;
            }
        }

        /// <summary>
        /// Sends the whole byte buffer in one write and then empties it, whatever WriteToPrinter
        /// returns; an empty buffer does nothing. Holding Locker keeps appends by WriteToBuffer
        /// from interleaving with the flush.
        /// </summary>
        public void WriteBuffer()
        {
            lock (Locker)
            {
                if (accumulatingBuffer.Length == 0) return;
                WriteToPrinter(accumulatingBuffer, accumulatingBuffer.Length);
                accumulatingBuffer = new byte[] { };
            }
        }

        /// <summary>
        /// Returns false instead of throwing when count is zero, when the port is missing or
        /// closed, or when the send fails, and logs the last two cases. Only the first count bytes
        /// of buffer are copied and sent, so callers may pass a larger array.
        /// </summary>
        protected bool WriteToPrinter(byte[] buffer, int count)
        {
            if (count == 0)
            {
                return false;
            }

            if (Printer == null || !Printer.IsOpen)
            {
                _log.Warning("WriteToPrinter: printer port is not open");
                return false;
            }

            try
            {
                // SendCommand ожидает byte[]
                var dataToSend = new byte[count];
                Buffer.BlockCopy(buffer, 0, dataToSend, 0, count);
                Printer.SendCommand(dataToSend, null);
                return true;
            }
            catch (Exception ex)
            {
                _log.Error(ex, "WriteToPrinter failed");
                return false;
            }
        }

        #endregion Print and Send Methods

        #region Override Status Methods

        //Основной поток

        /// <summary>
        /// Цикл мониторинга состояния принтера
        /// </summary>
        public override void StatusThreadProc()
        {
            // Polls once immediately and then once per StatusCheckTimeOut. WaitOne returns true as
            // soon as exitEvent is set, which ends the loop, and refresh errors are logged without
            // stopping the thread.
            do
            {
                // Периодический опрос принтера
                try
                {
                    RefreshPrinterState(PrinterState);
                }
                catch (Exception ex)
                {
                    _log.Error(ex, "Error reading status");
                }

                //Если прибиваем то дожидаемся события выполнения
            } while (!exitEvent.WaitOne(StatusCheckTimeOut, false));
        }

        /// <summary>
        /// Looks the printer up by name and builds a second WindowsPrinter from the record as a
        /// snapshot; if the printer is missing or, on Windows, the snapshot has no driver name (lpstat
        /// names none), nothing changes.
        /// Otherwise each differing state sets its CallPrinterStateChangedEvent,
        /// CallCoverStateChangedEvent, CallErrorEvent or CallPaperSensorStateChangedEvent flag. The
        /// snapshot values are then copied over, and the base class receives the snapshot's
        /// PrinterState.
        /// </summary>
        public override void RefreshPrinterState(PrinterState state)
        {
            var installed = InstalledPrinter.GetPrinter(PrinterName);
            if (installed == null)
            {
                return;
            }

            var status = new WindowsPrinter(installed);

            if (status == null || OperatingSystem.IsWindows() && string.IsNullOrEmpty(status.DriverName))
            {
                return;
            }

            if (PrinterState != status.PrinterState)
            {
                CallPrinterStateChangedEvent = true;
            }

            if (CoverState != status.CoverState)
            {
                CallCoverStateChangedEvent = true;
            }

            // A change back to ErrorType.NO raises no error flag, but the new value is still
            // stored below.
            if (ErrorType != status.ErrorType && status.ErrorType != ErrorType.NO)
            {
                CallErrorEvent = true;
            }

            if (PaperSensorState != status.PaperSensorState)
            {
                CallPaperSensorStateChangedEvent = true;
            }

            //Обновляем глобальные переменные принтера
            PrinterName = status.PrinterName;
            PortName = status.PortName;
            ModelName = status.ModelName;
            ErrorType = status.ErrorType;
            PaperSensorState = status.PaperSensorState;
            CoverState = status.CoverState;
            PrinterStateDesc = status.PrinterStateDesc;

            base.RefreshPrinterState(status.PrinterState);
        }

        #endregion Override Status Methods

        /// <summary>
        /// A blank port name returns at once; otherwise the Printer property is read inside a try,
        /// so any exception it throws is logged as a warning instead of escaping Open.
        /// </summary>
        private void TryOpenPortFromPortName(string portName)
        {
            if (string.IsNullOrWhiteSpace(portName))
            {
                return;
            }

            try
            {
                var printer = this.Printer;
            }
            catch (Exception ex)
            {
                _log.Warning(ex, "TryOpenPortFromPortName error for " + portName);
            }
        }

        /// <summary>
        /// Logger shared by all instances, tagged with WindowsPrinter as its source context.
        /// </summary>
        private static readonly Serilog.ILogger _log = Serilog.Log.ForContext<WindowsPrinter>();
    }
}
