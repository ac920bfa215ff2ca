using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Galdelin.Kiosk.Devices.Printers.PrinterTypes;
using Galdelin.KioskConsts.PathData;
using Interfaces.Printers;
using Interfaces.Printers.Enum;
using Garvifen.BusinessObjects;
using PrintersManager.Helpers;
using PrintersManager.PrinterTypes;
using PrintersManager.Printers.Other;
using Serilog;
using ILogger = Serilog.ILogger;
using SkiaSharp;
using Utilities;
using Utilities.ExtensionHelpers;

namespace PrintersManager.Printers
{
    /// <summary>
    /// Derived printers supply Identify and PrintBarcode and may override the command bytes, status
    /// parsing, printer checks and read-error handling; everything else works on the Printer port
    /// object chosen during Open.
    /// </summary>
    public abstract class BasePrinter : IPrinter, INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Static, so every constructor reassigns it; all instances log with the context of the
        /// most recently constructed printer type.
        /// </summary>
        protected static ILogger Logger;
        /// <summary>
        /// Fixed to the BasePrinter context, unlike Logger; only Reinit writes to it.
        /// </summary>
        private static readonly ILogger _log = Log.ForContext(typeof(BasePrinter));
        protected object Locker = new();

        /// <summary>
        /// Layout caches keyed by strings from BuildTypefaceKey and BuildFontKey; together they are
        /// capped at _maxCacheEntries by TrimCachesIfNeeded and emptied on Dispose.
        /// </summary>
        private readonly ConcurrentDictionary<string, SKTypeface> _typefaceCache = new();
        private readonly ConcurrentDictionary<string, SKFont> _fontCache = new();
        private readonly ConcurrentDictionary<string, SKPaint> _paintCache = new();
        private readonly object _cacheTrimLock = new();
        private readonly int _maxCacheEntries = 128;

        /// <summary>
        /// Every printed image is resized to this width before margins are added; MaxImageWidth
        /// subtracts both margins from it.
        /// </summary>
        protected const int _maxWidth = 576;
        /// <summary>
        /// Row height of the slices PrintRasterImage cuts a tall image into.
        /// </summary>
        private const int _blockHeight = 1152;

        private string _printerStateDesc;
        private string _port;
        private string _firmwareVersion;
        private string _manufacturerName;
        private string _serialNumber;
        private string _modelName;
        private PrinterState _printerState;
        private CoverState _coverState;
        private bool _printerTextAsImage;
        private PaperSensorState _paperSensorState;

        /// <summary>
        /// Defaults favour raster image printing, a cut after printing, events posted through
        /// AsyncOperation, and only the printer's own baud rates.
        /// </summary>
        protected BasePrinter()
        {
            CheckStatus = true;
            UseOnlySelfBoudRates = true;
            PrintAsRasterImage = true;
            CuttAfterPrint = true;
            CallEventsAsync = true;
            ProductIds = new List<int>();
            FontSettings = new FontSettings();
            NotResponseMinutes = TimeSpan.FromMinutes(10);
            LastResponse = DateTime.MinValue;
            FirstResponse = DateTime.MinValue;
            StatusCheckTimeOut = TimeSpan.FromSeconds(1);
            Logger = Log.ForContext(GetType());
            // Encoding.GetEncoding(1251) works on .NET only after a code-pages encoding provider
            // has been registered; otherwise it throws here.
            Encoding = Encoding.GetEncoding(1251);
            DefaultEncoding = Encoding.GetEncoding(1251);
            ExitEvent = new ManualResetEvent(false);
            // AsyncOperationManager captures the synchronization context of the constructing
            // thread, so posted events later run there, or on the thread pool when there is none.
            AsyncOperation = AsyncOperationManager.CreateOperation(null);
            OnPrinterStateChangedSendCallback = OnPrinterStateChangedCallback;
            OnCoverStateChangedSendCallback = OnCoverStateChangedCallback;
            OnPaperSensorStateChangedSendCallback = OnPaperSensorStateChangedCallback;
            OnErrorSendCallback = OnErrorCallback;
            OnPaperFeedSendCallback = OnPaperFeedCallback;

            // Each change on FontSettings is forwarded to the printer by the matching handler
            // below, but only in text mode and once a port exists.
            FontSettings.CharSizeChanged += OnCharSizeChanged;
            FontSettings.BoldChanged += OnBoldChanged;
            FontSettings.ItalicChanged += OnItalicChanged;
            FontSettings.UnderlineChanged += OnUnderlineChanged;
            FontSettings.CharSpacingChanged += OnCharSpacingChanged;
            FontSettings.AlignTypeChanged += OnAlignTypeChanged;
            FontSettings.FontChanged += OnFontChanged;
            FontSettings.RotationChanged += OnRotationChanged;
            FontSettings.InvertingChanged += OnInvertingChanged;
            FontSettings.SmoothingChanged += OnSmoothingChanged;
            FontSettings.CharacterCodeChanged += OnCharacterCodeChanged;
            FontSettings.CharSetChanged += OnCharSetChanged;

            // Runs after the subscriptions, so setting AlignType inside SetDefaultPrinterStates
            // fires OnAlignTypeChanged; Printer is still null here, so nothing is sent.
            ClearImage();
            SetDefaultPrinterStates();
        }

        public abstract bool Identify();

        public abstract void PrintBarcode(string text);

        /// <summary>
        /// Falls back to PrintBarcode unless a printer overrides it.
        /// </summary>
        public virtual void PrintBarcodeTypeC(string text)
        {
            PrintBarcode(text);
        }

        protected virtual byte Barcode128Specifier => 0;

        public virtual byte[] CuttCommand => PrinterCommands.ESC_i;
        public virtual byte[] InitCommand => PrinterCommands.ESC_AND;
        public virtual byte[] AsbCommand => PrinterCommands.None;

        /// <summary>
        /// Appends one English text per set flag, in this order and with no separator, so
        /// PresenterError plus AutoCutterError gives "Presenter errorAuto cutter error"; NoError
        /// gives an empty string.
        /// </summary>
        public virtual string ErrorTypeDescription
        {
            get
            {
                var result = string.Empty;
                if ((ErrorType & ErrorType.PresenterError) > 0)
                {
                    result += "Presenter error";
                }
                if ((ErrorType & ErrorType.AutoCutterError) > 0)
                {
                    result += "Auto cutter error";
                }
                if ((ErrorType & ErrorType.UnrecoverableError) > 0)
                {
                    result += "Unrecoverable error";
                }
                if ((ErrorType & ErrorType.AutoRecoveryError) > 0)
                {
                    result += "Auto recovery error";
                }
                return result;
            }
        }

        /// <summary>
        /// Отвечает за рисовку текставно картинку
        /// </summary>
        public FontSettings FontSettings { get; set; }

        public System.TimeSpan NotResponseMinutes { get; set; }
        public int TopPadding { get; set; }
        public int BottomPadding { get; set; }
        protected List<int> ProductIds { get; set; }
        protected int VendorId { get; set; }
        protected int ProductId { get; set; }

        protected IPrinterPort Printer { get; set; }
        protected DateTime LastResponse { get; set; }
        protected DateTime FirstResponse { get; set; }

        /// <summary>
        /// Count of responses in a row that arrived within NotResponseMinutes of the previous one
        /// while a printer-state event was flagged; ParseAsbResponce stops normal reporting once it
        /// passes 10.
        /// </summary>
        protected int SpamCount { get; set; }
        protected TimeSpan StatusCheckTimeOut { get; set; }
        protected bool PrintAsRasterImage { get; set; }

        /// <summary>
        /// ClearImage leaves a 1x1 bitmap, so this stays false until DrawString has grown the
        /// buffer past one pixel in both directions.
        /// </summary>
        protected bool HasImage => BufferImage.Height > 1 && BufferImage.Width > 1;

        /// <summary>
        /// Set by Dispose to end StatusThreadProc; Open resets it, or replaces it when its handle
        /// is closed.
        /// </summary>
        protected ManualResetEvent ExitEvent;
        protected Thread StatusCodeThread;
        protected SKBitmap BufferImage;
        protected AsyncOperation AsyncOperation;

        protected SendOrPostCallback OnPrinterStateChangedSendCallback;
        protected SendOrPostCallback OnCoverStateChangedSendCallback;
        protected SendOrPostCallback OnPaperSensorStateChangedSendCallback;
        protected SendOrPostCallback OnPaperFeedSendCallback;
        protected SendOrPostCallback OnErrorSendCallback;

        private float _offsetY;
        private float _offsetX;

        /// <summary>
        /// Margins are multiplied by this factor and truncated: PrinterMarginLeft 5 gives 39
        /// pixels, and with 5 on both sides MaxImageWidth is 576 - 39 - 39 = 498.
        /// </summary>
        protected virtual int _defautOffsetX => (int)(PrinterMarginLeft * 7.874015748031496);
        protected virtual int _offsetMarginRight => (int)(PrinterMarginRight * 7.874015748031496);
        protected int MaxImageWidth => _maxWidth - _defautOffsetX - _offsetMarginRight;

        protected string Port
        {
            get => _port;
            set
            {
                _port = value;
                OnPropertyChanged(nameof(Port));
            }
        }

        public bool CheckStatus { get; set; }
        public string Name => GetType().Name;

        /// <summary>
        /// Only meaningful for a COMPrinter port: reads 0 and ignores writes for USB ports or when
        /// no port exists.
        /// </summary>
        public int BaudRate
        {
            get => Printer is COMPrinter printer ? printer.BaudRate : 0;
            set
            {
                if (Printer is COMPrinter printer)
                {
                    printer.BaudRate = value;
                }
            }
        }

        /// <summary>
        /// Both this and PortName dereference Printer directly, so they need a port object to
        /// exist, which Open or one of the searches creates.
        /// </summary>
        public int ReadWriteTimeout
        {
            get => Printer.ReadWriteTimeout;
            set => Printer.ReadWriteTimeout = value;
        }

        public virtual bool IsOpen => Printer != null && Printer.IsOpen;

        public virtual string PortName
        {
            get => Printer.PortName;
            set => Printer.PortName = value;
        }

        public bool CuttAfterPrint { get; set; }
        public bool CallEventsAsync { get; set; }
        public bool CallPrinterStateChangedEvent { get; set; }
        public bool CallErrorEvent { get; set; }
        public bool CallCoverStateChangedEvent { get; set; }
        public bool CallPaperFeedEvent { get; set; }
        public bool CallPaperSensorStateChangedEvent { get; set; }
        public List<int> PrinterBoundRates { get; set; }
        public Encoding Encoding { get; set; }
        public Encoding DefaultEncoding { get; set; }
        public bool UseCommands { get; set; }
        public bool Barcode { get; set; }

        public bool UseOnlySelfBoudRates { get; set; }

        public string RomVersionId { get; set; }

        public string FirmwareVersion
        {
            get => _firmwareVersion;
            set
            {
                _firmwareVersion = value;
                OnPropertyChanged(nameof(FirmwareVersion));
            }
        }

        public string ManufacturerName
        {
            get => _manufacturerName;
            set
            {
                _manufacturerName = value;
                OnPropertyChanged(nameof(ManufacturerName));
            }
        }

        public string SerialNumber
        {
            get => _serialNumber;
            set
            {
                _serialNumber = value;
                OnPropertyChanged(nameof(SerialNumber));
            }
        }

        /// <summary>
        /// Unlike FirmwareVersion, ManufacturerName and SerialNumber, this property and the three
        /// state properties below raise PropertyChanged only when the value actually changes.
        /// </summary>
        public string ModelName
        {
            get => _modelName;
            set
            {
                if (_modelName == value)
                {
                    return;
                }
                _modelName = value;
                OnPropertyChanged(nameof(ModelName));
            }
        }

        public PrinterState PrinterState
        {
            get => _printerState;
            set
            {
                if (_printerState == value)
                {
                    return;
                }
                _printerState = value;
                // PrinterStateDesc is computed from the state, so its change is announced as well.
                OnPropertyChanged(nameof(PrinterState));
                OnPropertyChanged(nameof(PrinterStateDesc));
            }
        }

        public PaperSensorState PaperSensorState
        {
            get => _paperSensorState;
            set
            {
                if (_paperSensorState == value)
                {
                    return;
                }
                _paperSensorState = value;
                OnPropertyChanged(nameof(PaperSensorState));
            }
        }

        public CoverState CoverState
        {
            get => _coverState;
            set
            {
                if (_coverState == value)
                {
                    return;
                }
                _coverState = value;
                OnPropertyChanged(nameof(CoverState));
            }
        }

        /// <summary>
        /// A non-empty value set from outside wins over the computed text. Otherwise an open cover
        /// is reported before anything else, then Ready; for Alarm the paper-end flag and then the
        /// error flags are checked in the order shown, and every other combination yields the
        /// unknown-state text.
        /// </summary>
        public string PrinterStateDesc
        {
            get
            {
                if (string.IsNullOrEmpty(_printerStateDesc))
                {
                    if (CoverState == CoverState.Open)
                    {
                        return "Кришка принтера відкрита";
                    }
                    if (PrinterState.Ready == PrinterState)
                    {
                        return "Принтер готовий до друку";
                    }
                    if (PrinterState.Alarm == PrinterState)
                    {
                        if (CoverState == CoverState.Open)
                        {
                            return "Кришка принтера відкрита";
                        }
                        if ((PaperSensorState & PaperSensorState.End) > 0)
                        {
                            return "Закінчилась бумага";
                        }
                        if (ErrorType != ErrorType.NoError)
                        {
                            if ((ErrorType & ErrorType.PresenterError) > 0)
                            {
                                return "Помилка подаючого пристрою";
                            }
                            if ((ErrorType & ErrorType.AutoCutterError) > 0)
                            {
                                return "Помилка леза";
                            }
                            if ((ErrorType & ErrorType.UnrecoverableError) > 0)
                            {
                                return "Непоправна апаратна помилка";
                            }
                            if ((ErrorType & ErrorType.AutoRecoveryError) > 0)
                            {
                                return "Поправна апаратна помилка";
                            }
                        }
                    }
                    return "Невiдомо";
                }
                return _printerStateDesc;
            }
            set
            {
                if (_printerStateDesc == value)
                {
                    return;
                }
                _printerStateDesc = value;
                OnPropertyChanged(nameof(PrinterStateDesc));
            }
        }

        public ErrorType ErrorType { get; set; }
        public bool NeedSendState { get; set; }

        public bool IsPaperFeed { get; set; }

        public bool PrinterTextAsImage
        {
            get => _printerTextAsImage;
            set
            {
                _printerTextAsImage = value;
                OnPropertyChanged(nameof(PrinterTextAsImage));
            }
        }

        public string BarcodeType { get; set; }

        public event EventHandler PrinterStateChanged;
        public event EventHandler CoverStateChanged;
        public event EventHandler PaperSensorStateChanged;
        public event EventHandler PaperFeed;
        public event EventHandler Error;

        /// <summary>
        /// Receives the number of PrinterException reads in a row; returning true makes ReadStatus
        /// swallow the error and report no response. The base returns false, so the exception
        /// reaches StatusThreadProc, which logs it.
        /// </summary>
        protected virtual bool HandleReadError(int errorInRowCounter)
        {
            return false;
        }

        /// <summary>
        /// Restores DefaultEncoding and resets FontSettings; ResetPrintParams runs this before
        /// SendPrintParams.
        /// </summary>
        protected virtual void SetDefaultPrintParams()
        {
            Encoding = DefaultEncoding;
            FontSettings.Reset();
        }

        protected virtual void SendPrintParams()
        {
            Encoding = Encoding;
            FontSettings.Reset();
        }

        public bool QrCode { get; set; }
        private int _readErrorCounter;

        /// <summary>
        /// Runs on StatusCodeThread, started by Init. Each round reads status first and then waits
        /// StatusCheckTimeOut (one second by default) on ExitEvent, so the first read is immediate
        /// and Dispose ends the loop by setting the event. A round without a response calls
        /// CheckPrinterStatus, which only acts after NotResponseMinutes of silence.
        /// </summary>
        public virtual void StatusThreadProc()
        {
            // One 10-byte buffer is reused by every round.
            var asb = new byte[10];

            while (true)
            {
                var isResponceReaded = false;
                try
                {
                    isResponceReaded = ReadStatus(asb);
                }
                catch (Exception exception)
                {
                    // Read errors never end the loop; they are only logged.
                    Logger.Error(exception, "Ошибка при чтении статуса");
                }

                if (ExitEvent.WaitOne(StatusCheckTimeOut, false))
                {
                    break;
                }

                if (!isResponceReaded)
                {
                    CheckPrinterStatus();
                }
            }
        }

        /// <summary>
        /// A read of one byte or more goes to ParseAsbResponce and resets the error counter; a read
        /// of zero also resets the counter but reports no response. Only PrinterExceptions in a row
        /// are counted for HandleReadError.
        /// </summary>
        protected virtual bool ReadStatus(byte[] asb)
        {
            try
            {
                var bytesRead = Printer.ReadResponse(asb, 0, asb.Length);
                if (bytesRead >= 1)
                {
                    ParseAsbResponce(asb, bytesRead);
                    _readErrorCounter = 0;
                    return true;
                }
                else
                {
                    _readErrorCounter = 0;
                    return false;
                }
            }
            catch (PrinterException)
            {
                _readErrorCounter++;
                if (HandleReadError(_readErrorCounter))
                {
                    return false;
                }
                throw;
            }
        }

        /// <summary>
        /// Sends nothing and keeps BufferImage when the printer is not Ready. Otherwise the image
        /// (BufferImage when null) is resized to _maxWidth, padded by the margins, passed through
        /// ConvertToMonochrome and encoded by GetImageData as dot bands, then the buffer is
        /// cleared. A PrinterException from the port triggers Reinit before it is rethrown.
        /// </summary>
        protected virtual void PrintBitImage(SKBitmap image = null)
        {
            try
            {
                if (PrinterState == PrinterState.Ready)
                {
                    if (image == null)
                    {
                        image = BufferImage;
                    }
                    // AddMarginToPicture pads only when the resized width plus the left margin
                    // still fits in _maxWidth; otherwise the image goes out without margins.
                    image = AddMarginToPicture(image.ResizeBitmap(_maxWidth), _defautOffsetX, _offsetMarginRight);
                    var bitmap = ConvertToMonochrome(image);
                    var commandData = GetImageData(bitmap);

                    Printer.SendCommand(commandData);
                    ClearImage();
                }
            }
            catch (PrinterException)
            {
                Reinit();
                throw;
            }
        }

        /// <summary>
        /// Same Ready gate, resizing, margins and Reinit-on-error as PrintBitImage, but the image
        /// is cut into slices of _blockHeight rows, each sent by PrintRaterImageIntenal between one
        /// command sequence sent before the loop and one after it. The same two three-byte
        /// sequences also frame the bands in GetImageData.
        /// </summary>
        protected virtual void PrintRasterImage(SKBitmap image = null)
        {
            try
            {
                if (PrinterState == PrinterState.Ready)
                {
                    if (image == null)
                    {
                        image = BufferImage;
                    }
                    var resizeBitmap = image.ResizeBitmap(_maxWidth);

                    image = AddMarginToPicture(resizeBitmap, _defautOffsetX, _offsetMarginRight);
                    var partiImages = Utilities.ImageHelper.SliceImage(image, _blockHeight);
                    Printer.SendCommand(new byte[] { 27, 51, 0 });
                    foreach (var partImage in partiImages)
                    {
                        PrintRaterImageIntenal(partImage);
                    }

                    Printer.SendCommand(new byte[] { 27, 100, 0 });
                    ClearImage();
                }
            }
            catch (PrinterException)
            {
                Reinit();
                throw;
            }
        }

        /// <summary>
        /// Sends an eight-byte header whose last four bytes are the width in bytes (columns / 8)
        /// and the height in rows, each as a low and a high byte, together with the pixel array
        /// from ImageToArray. Up to 255 the low byte is the value and the high byte 0, so a
        /// 576-wide slice gives 72 and 0. Above 255 the low byte is the value truncated to 8 bits
        /// and the high byte the value divided by 255 for the width or 256 for the height, so 1152
        /// rows give 128 and 4.
        /// </summary>
        private void PrintRaterImageIntenal(SKBitmap bitmap)
        {
            var size = PrinterHelpers.GetImageSize(bitmap, 8);
            var image = PrinterHelpers.ImageToArray(bitmap, 8);
            var widthData = size.X / 8;
            var widthLessByte = widthData > byte.MaxValue ? (byte)widthData : (byte)(widthData % byte.MaxValue);
            var widthMoreByte = widthData > byte.MaxValue ? (byte)(widthData / byte.MaxValue) : (byte)0;
            var heightLessByte = (byte)(size.Y % (byte.MaxValue + 1));
            var heightMoreByte = (byte)(size.Y / (byte.MaxValue + 1));
            Printer.SendCommand(new byte[] { 29, 118, 48, 48, widthLessByte, widthMoreByte, heightLessByte, heightMoreByte }, image);
            // Waits 1.3 ms per row before the next slice, so a full 1152-row slice pauses 1497 ms.
            Thread.Sleep((int)(bitmap.Height * 1.3));
        }

        /// <summary>
        /// Печатает картинку
        /// </summary>
        public virtual void PrintImage(SKBitmap image = null)
        {
            // Chooses raster slices or dot bands from PrintAsRasterImage, which the constructor
            // sets to true.
            if (PrintAsRasterImage)
            {
                PrintRasterImage(image);
            }
            else
            {
                PrintBitImage(image);
            }
        }

        /// <summary>
        /// Парсит ответ из принтера
        /// </summary>
        /// <param name="asb">данные из принтера</param>
        /// <param name="bytesRead">колличество прочитаных байт</param>
        public virtual void ParseAsbResponce(byte[] asb = null, int? bytesRead = default)
        {
            // Applies the event flags set before the call; asb and bytesRead are not read by this
            // base version. FirstResponse is recorded once. notResponse is true when the previous
            // accepted response came less than NotResponseMinutes ago; such responses raise
            // SpamCount while CallPrinterStateChangedEvent is set, and any other response resets
            // it to 0. The first call always goes through, since LastResponse starts at
            // DateTime.MinValue.
            if (FirstResponse == DateTime.MinValue)
            {
                FirstResponse = DateTime.Now;
            }
            var notResponse = DateTime.Now.Subtract(LastResponse).TotalMinutes < NotResponseMinutes.TotalMinutes;
            if (notResponse && CallPrinterStateChangedEvent)
            {
                SpamCount++;
            }
            else
            {
                SpamCount = 0;
            }

            // From the eleventh such response in a row, the state is forced to NotReady and
            // reported once, with NeedSendState guarding repeats; the method then returns without
            // CallEvents or a new LastResponse, so the flags stay set and normal handling resumes
            // NotResponseMinutes after the last accepted response.
            if (notResponse && SpamCount > 10)
            {
                if (NeedSendState)
                {
                    NeedSendState = false;
                    PrinterState = PrinterState.NotReady;
                    if (CallEventsAsync)
                    {
                        AsyncOperation.Post(OnPrinterStateChangedSendCallback, default);
                    }
                    else
                    {
                        OnPrinterStateChanged();
                    }
                }
                return;
            }
            // Normal path: fire and clear the flagged events, record the time and re-arm
            // NeedSendState for CheckPrinterStatus and the branch above.
            CallEvents();
            LastResponse = DateTime.Now;
            NeedSendState = true;
        }

        /// <summary>
        /// Does nothing unless the state really changes, and even then CallEvents raises only the
        /// events whose Call flags are already set; this method does not set
        /// CallPrinterStateChangedEvent itself.
        /// </summary>
        public virtual void RefreshPrinterState(PrinterState state)
        {
            if (PrinterState != state)
            {
                PrinterState = state;
                CallEvents();
            }
        }

        /// <summary>
        /// Errors are logged and reported through the Error event, never thrown. The status thread
        /// starts only when none exists, so OnPrinterStateChanged calling Init on every Ready
        /// report resends the commands and print parameters without starting a second thread.
        /// </summary>
        public virtual void Init()
        {
            try
            {
                Printer.SendCommand(InitCommand);
                // byte[] comparison is by reference, so only the PrinterCommands.None instance
                // itself skips this send.
                if (AsbCommand != PrinterCommands.None)
                {
                    Printer.SendCommand(AsbCommand);
                }
                ResetPrintParams();
                if (StatusCodeThread == null)
                {
                    StatusCodeThread = new Thread(StatusThreadProc)
                    {
                        Name = Name
                    };
                    StatusCodeThread.Start();
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
                OnError();
            }
        }

        /// <summary>
        /// The QR bitmap is centred within MaxImageWidth first; PrintImage then resizes it and adds
        /// the margins.
        /// </summary>
        public virtual void PrintQrCode(string text)
        {
            PrintImage(CenterPicture(PrinterHelpers.GenerateQrCodeFast(text)));
        }

        /// <summary>
        /// Used when a port name is already known. Once the port opens, Identify is tried and the
        /// port is closed when it fails; Open then throws if the port is not
        /// open.
        /// </summary>
        protected void OpenPrinter()
        {
            if (Printer.OpenPort())
            {
                if (!Identify())
                {
                    Printer.ClosePort();
                }
            }
        }

        /// <summary>
        /// In text mode the string goes through ToPrintable, is split on Environment.NewLine, and
        /// each piece is converted from UTF-16 to Encoding and sent, with one LF per separator;
        /// empty pieces send only the LF. For "A", NewLine, "B" with lineFeed true the printer gets
        /// A, LF, B, LF. The separator is the platform's, so on Linux only "\n" splits.
        /// </summary>
        public virtual void PrintText(string text, bool lineFeed)
        {
            if (PrinterTextAsImage)
            {
                PrintTextAsImage(text, lineFeed);
                return;
            }
            text = text.ToPrintable(Encoding);
            var unicode = UnicodeEncoding.Unicode;
            var start = 0;
            int index;
            var newLineLen = Environment.NewLine.Length;
            while ((index = text.IndexOf(Environment.NewLine, start, StringComparison.Ordinal)) != -1)
            {
                var value = text[start..index];
                start = index + newLineLen;
                if (value != string.Empty)
                {
                    var unicodeBytes = unicode.GetBytes(value);
                    var convertedBytes = System.Text.Encoding.Convert(unicode, Encoding, unicodeBytes);
                    Printer.SendCommand(convertedBytes);
                }
                Printer.SendCommand(PrinterCommands.LF);
            }

            // Text after the last separator gets an LF only when lineFeed is set.
            var valueEnd = text[start..text.Length];
            if (valueEnd != string.Empty)
            {
                var unicodeBytes = unicode.GetBytes(valueEnd);
                var convertedBytes = System.Text.Encoding.Convert(unicode, Encoding, unicodeBytes);
                Printer.SendCommand(convertedBytes);
            }
            if (lineFeed)
            {
                Printer.SendCommand(PrinterCommands.LF);
            }
        }

        /// <summary>
        /// Writes BufferImage as PNG to a fixed path chosen by operating system, creating the
        /// folder and overwriting any earlier file.
        /// </summary>
        private void SaveImage()
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                string filePath = @"C:\QrTest\TestQr.png";
                PathHelper.EnsureDirectoryExists(Path.GetDirectoryName(filePath));

                using (var fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
                {
                    BufferImage.Encode(fileStream, SKEncodedImageFormat.Png, 100);
                }
            }
            else
            {
                string filePath = "/opt/QrTest/TestQr.png";
                PathHelper.EnsureDirectoryExists(Path.GetDirectoryName(filePath));

                using (var fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
                {
                    BufferImage.Encode(fileStream, SKEncodedImageFormat.Png, 100);
                }
            }
        }

        /// <summary>
        /// Does nothing unless Ready. In image mode any pending BufferImage is printed before the
        /// cut and no padding feeds are sent; in text mode BottomPadding LFs come before the cut
        /// and TopPadding LFs after it.
        /// </summary>
        public virtual void FullCuttingPaper()
        {
            if (PrinterState == PrinterState.Ready)
            {
                if (PrinterTextAsImage)
                {
                    if (HasImage)
                    {
                        PrintImage();
                    }
                    CuttPaper();
                }
                else
                {
                    BottomPaddingFeedPaper();
                    CuttPaper();
                    TopPaddingFeedPaper();
                }
            }
        }

        protected virtual void BottomPaddingFeedPaper()
        {
            for (var i = 0; i < BottomPadding; i++)
            {
                Printer.SendCommand(PrinterCommands.LF);
            }
        }

        protected virtual void TopPaddingFeedPaper()
        {
            for (var i = 0; i < TopPadding; i++)
            {
                Printer.SendCommand(PrinterCommands.LF);
            }
        }

        protected virtual void CuttPaper()
        {
            Printer.SendCommand(CuttCommand);
        }

        /// <summary>
        /// Resets the layout cursor together with the buffer, so the next DrawString starts at the
        /// top left of a fresh image.
        /// </summary>
        protected void ClearImage()
        {
            BufferImage = new SKBitmap(1, 1);
            _offsetY = 0;
            _offsetX = 0;
        }

        /// <summary>
        /// Called by the status thread after a round without a response, and acts once per silence:
        /// when NotResponseMinutes have passed since LastResponse it clears NeedSendState, and only
        /// a Ready printer that fails CheckPrinter moves to NotReady. With the defaults, a printer
        /// last heard at minute 0 is checked in the first silent round at or after minute 10.
        /// </summary>
        protected void CheckPrinterStatus()
        {
            if (NeedSendState)
            {
                if (LastResponse + NotResponseMinutes <= DateTime.Now)
                {
                    NeedSendState = false;
                    if (PrinterState == PrinterState.Ready && !CheckPrinter())
                    {
                        RefreshPrinterState(PrinterState.NotReady);
                    }
                }
            }
        }

        /// <summary>
        /// Used by the constructor and by Dispose; setting AlignType here fires OnAlignTypeChanged,
        /// which sends a command only when a port exists and text mode is on.
        /// </summary>
        protected void SetDefaultPrinterStates()
        {
            FontSettings.AlignType = AlignType.Left;
            PrinterState = PrinterState.NotReady;
            ErrorType = ErrorType.NoError;
            PaperSensorState = PaperSensorState.None;
            CoverState = CoverState.Close;
            IsPaperFeed = false;
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// The base check always passes, so CheckPrinterStatus changes nothing unless a printer
        /// overrides this.
        /// </summary>
        public virtual bool CheckPrinter()
        {
            return true;
        }

        /// <summary>
        /// Same as Dispose; Reinit runs Open and Init on the same object afterwards.
        /// </summary>
        public void Close()
        {
            Dispose();
        }

        /// <summary>
        /// Набор скоростей для данного принтера
        /// </summary>
        /// <returns></returns>
        private List<int> GetBundRates()
        {
            // PrinterBoundRates must be set, since AddRange throws on null. When
            // UseOnlySelfBoudRates is true and the list has entries, only those are tried, in
            // their order. Otherwise, including for an empty list, 9600 is appended if absent and
            // every other value of the BaudRate enum follows from highest to lowest: {19200} gives
            // 19200, 9600, then the remaining enum values.
            var result = new List<int>();
            result.AddRange(PrinterBoundRates);

            if (!UseOnlySelfBoudRates || result.Count == 0)
            {
                var baudRates = Enum.GetValues(typeof(BaudRate)).Cast<int>().ToList();
                if (!result.Exists(o => o == 9600))
                {
                    result.Add(9600);
                }
                result.AddRange(baudRates.Except(result).OrderByDescending(i => i).ToList());
            }
            return result;
        }

        public virtual void Open()
        {
            Open(true);
        }

        /// <summary>
        /// USB is tried only when VendorId is set and Port is empty or "usb" in any case; each id
        /// in ProductIds is tried until one opens and identifies, with ProductId used when the list
        /// is empty. A failed USB search drops the port object and falls through to the serial
        /// search, which also runs when there is no port object or its name is empty or "-1";
        /// otherwise the known port is reopened by OpenPrinter.
        /// </summary>
        protected void Open(bool readFromPort)
        {
            if (VendorId != 0)
            {
                if (string.IsNullOrEmpty(Port) || Port.ToLower().Equals("usb"))
                {
                    if (ProductIds.Count == 0)
                    {
                        ProductIds.Add(ProductId);
                    }

                    var found = false;
                    foreach (var productId in ProductIds)
                    {
                        if (SearchUsbPrinter(VendorId, productId, readFromPort))
                        {
                            found = true;
                            break;
                        }
                    }
                    if (!found || !Printer.IsOpen)
                    {
                        Printer.Dispose();
                        Printer = null;
                    }
                    else
                    {
                        // Successful USB and serial searches re-arm the ExitEvent and return here.
                        ResetExitEvent();
                        return;
                    }
                }
            }
            if (Printer == null || Printer.PortName.Equals("-1") || string.IsNullOrEmpty(Printer.PortName))
            {
                if (SearchComPrinter())
                {
                    if (Printer != null && Printer.IsOpen)
                    {
                        ResetExitEvent();
                        return;
                    }
                }
                Printer = null;
            }
            else
            {
                OpenPrinter();
            }

            // Any path that leaves no open port ends in a PrinterException with PortOpenError.
            if (Printer == null || !Printer.IsOpen)
            {
                throw new PrinterException(StatusCode.PortOpenError);
            }

            // Re-arms the event the status loop waits on.
            if (!ExitEvent.SafeWaitHandle.IsClosed)
            {
                ExitEvent.Reset();
            }
            else
            {
                ExitEvent = new ManualResetEvent(false);
            }
        }

        private void ResetExitEvent()
        {
            if (!ExitEvent.SafeWaitHandle.IsClosed)
            {
                ExitEvent.Reset();
            }
            else
            {
                ExitEvent = new ManualResetEvent(false);
            }
        }

        /// <summary>
        /// Ishet
        /// </summary>
        /// <returns></returns>
        public bool SearchComPrinter()
        {
            // Always replaces Printer with a new COMPrinter. Port null means every available COM
            // port; any other value, even an empty one, is the only port tried. Each port is
            // reserved through SerialPortManager before use and skipped when already reserved, and
            // every rate from GetBundRates is tried with an open followed by Identify.
            Printer = new COMPrinter();
            var ports = Port == null ? PrinterHelpers.GetAvailableComPorts() : new List<string> { Port };
            var bunds = GetBundRates();

            foreach (var port in ports)
            {
                if (!SerialPortManager.ReservePort(port))
                {
                    continue; // Порт уже занят
                }

                foreach (var bund in bunds)
                {
                    ((COMPrinter)Printer).BaudRate = bund;
                    Printer.PortName = port;

                    if (Printer.OpenPort() && Identify())
                    {
                        // Returns with the port still open and reserved; Dispose releases the
                        // reservation.
                        return true;
                    }

                    Printer.ClosePort();
                }

                // Released only after every rate failed on this port.
                SerialPortManager.ReleasePort(port); // Освобождаем порт после всех попыток
            }

            // Printer is left as a closed COMPrinter; Open sets it to null.
            return false;
        }

        /// <summary>
        /// Creates the OS-specific USB port object, opens it by vendor and product id and, when
        /// readFromPort is set, drains pending input by reading 255-byte chunks until a read
        /// returns fewer bytes. The ids are stored only after the port opened, and the result is
        /// whatever Identify returns. Exceptions are swallowed after the port is closed.
        /// </summary>
        public bool SearchUsbPrinter(int vendorId, int productId, bool readFromPort = true)
        {
            try
            {
                if (Printer != null && Printer.IsOpen)
                {
                    Printer.Dispose();
                }
                Printer = GetPrinter();
                ((IUSBPrinter)Printer).VendorID = vendorId;
                ((IUSBPrinter)Printer).ProductID = productId;

                if (!Printer.OpenPort())
                {
                    return false;
                }

                if (readFromPort)
                {
                    var buffer = new byte[255];
                    while (Printer.ReadResponse(buffer, 0, buffer.Length) == buffer.Length) ;
                }

                VendorId = vendorId;
                ProductId = productId;

                return Identify();
            }
            catch (System.Exception)
            {
                Printer.ClosePort();
            }
            return false;
        }

        /// <summary>
        /// Two or more separators, or one with text on both sides, draw every part on its own line.
        /// With one separator and an empty side only the non-empty part is drawn and the cursor
        /// moves down, so "Total" followed by
        /// NewLine prints "Total"; a lone NewLine passes null, which DrawString turns into a blank
        /// line. Text without a separator is drawn at the current X, and the next call continues on
        /// the same line.
        /// </summary>
        public void PrintTextAsImage(string printText, bool lineFeed)
        {
            if (printText.Contains(Environment.NewLine))
            {
                var nline = printText.Split(new[] { Environment.NewLine }, StringSplitOptions.None);
                if (nline.Count() > 2 || nline.All(o => !string.IsNullOrEmpty(o)))
                {
                    foreach (var item in nline)
                    {
                        Draw(item, true);
                    }
                }
                else
                {
                    Draw(nline.FirstOrDefault(o => !string.IsNullOrEmpty(o)), true);
                }
            }
            else
            {
                Draw(printText[..printText.Length], false);
            }
        }
        /// <summary>
        /// Size of the last drawn piece; DrawString uses its height to move down when multi-line
        /// text would start mid-line.
        /// </summary>
        private SKSize _lastSize;

        private void Draw(string item, bool newLine = false)
        {
            var size = DrawString(item);
            _lastSize = size;
            if (newLine)
            {
                _offsetY += (int)size.Height;
                _offsetX = 0;
            }
            else
            {
                _offsetX += (int)size.Width;
            }
        }

        /// <summary>
        /// Init calls this after the init commands.
        /// </summary>
        public void ResetPrintParams()
        {
            SetDefaultPrintParams();
            SendPrintParams();
        }

        /// <summary>
        /// Lays one piece of text into BufferImage at the cursor (_offsetX, _offsetY), wrapping at
        /// MaxImageWidth, and returns the size Draw uses to move the cursor. With CharSize 12 the
        /// font is 16 px and lineHeight 19.2.
        /// </summary>
        private SKSize DrawString(string item)
        {
            var textPaint = SKPaint;
            var textFont = TextFont;
            item = string.IsNullOrEmpty(item) ? " " : item.RemoveSpecialChars();

            float lineHeight = textFont.Size * 1.2f;
            var sizeText = CalcSize(item, textFont);
            // Text needing two lines or more does not start mid-line: it moves down by the last
            // piece's height, starts at X 0 and is measured again for the full width.
            if (sizeText.Height >= lineHeight * 2 && _offsetX > 0)
            {
                _offsetY += _lastSize.Height; // Переход на новую строку
                _offsetX = 0; // Сброс смещения по X
                sizeText = CalcSize(item, textFont); // Пересчёт размеров после переноса
                item = item.TrimStart();
            }

            // Grows the canvas before drawing so the new lines fit; the old content is copied to
            // the top and the width is always MaxImageWidth.
            var previousImage = BufferImage;
            BufferImage = NewImage(BufferImage, new SKSize(MaxImageWidth, _offsetY + sizeText.Height));
            previousImage.Dispose();
            var metrics = textFont.Metrics;
            // Font Ascent is negative, so subtracting it puts the baseline below the top of the
            // cursor line.
            float textY = _offsetY - metrics.Ascent; // Убираем смещение по верхней линии
            float textX = _offsetX;

            using (var canvas = new SKCanvas(BufferImage))
            {
                var words = item.SplitWithSeparator(' '); // Разбиваем текст на слова с учетом разделителей
                var currentLine = "";

                foreach (var word in words)
                {
                    float wordWidth = textFont.MeasureText(word);

                    // A word wider than the remaining space is broken character by character; each
                    // full line is drawn and the overflowing character starts the next one.
                    if (wordWidth > MaxImageWidth - _offsetX)
                    {
                        // Постепенный перенос для слов длиннее строки
                        foreach (var c in word)
                        {
                            var testLineChar = currentLine + c;
                            var charWidth = textFont.MeasureText(testLineChar);

                            if (charWidth > MaxImageWidth - _offsetX)
                            {
                                // Перенос строки
                                textX = GetAdjustedX(_offsetX);
                                textY = _offsetY - textFont.Metrics.Ascent;
                                canvas.DrawText(currentLine, textX, textY, TextAlign, textFont, textPaint);
                                _offsetY += lineHeight;
                                _offsetX = 0;
                                currentLine = c.ToString();
                            }
                            else
                            {
                                currentLine = testLineChar;
                            }
                        }
                    }
                    else
                    {
                        // Обычная обработка слов
                        var testLine = string.IsNullOrEmpty(currentLine) ? word : currentLine + (currentLine.EndsWith(' ') ? string.Empty : " ") + word;
                        float width = textFont.MeasureText(testLine);

                        // A word that would overflow ends the current line unless that line is
                        // empty; the finished line is drawn and Y moves down by lineHeight.
                        if (width > MaxImageWidth - _offsetX && !string.IsNullOrEmpty(currentLine))
                        {
                            // Перенос строки
                            textX = GetAdjustedX(_offsetX);
                            textY = _offsetY - metrics.Ascent;
                            canvas.DrawText(currentLine, textX, textY, TextAlign, textFont, textPaint);
                            _offsetY += lineHeight;
                            _offsetX = 0;
                            currentLine = word; // Начинаем новую строку
                        }
                        else
                        {
                            // Продолжаем накапливать строку
                            currentLine = testLine;
                        }
                    }
                }

                // Рисуем оставшуюся текущую строку
                textY = _offsetY - metrics.Ascent;
                // The last line stays where the cursor is, so a following call without a line
                // break continues after it.
                textX = GetAdjustedX(_offsetX);
                canvas.DrawText(currentLine, textX, textY, TextAlign, textFont, textPaint);
            }
            // Обновление смещения для следующей строки, если нужно
            if ((sizeText.Height / lineHeight) > 1)
            {
                // After multi-line text Y already points at the last line; adding lineHeight minus
                // the font size here and returning the font size as height makes Draw's line break
                // advance one full lineHeight in total.
                _offsetY += lineHeight - textFont.Size; // Учитываем межстрочный интервал
                sizeText.Height = textFont.Size;
            }

            return new SKSize(sizeText.Width, sizeText.Height);
        }

        // Корректируем X в зависимости от выравнивания
        private float GetAdjustedX(float baseX)
        {
            // Returns the anchor X for DrawText, which then aligns the text around it: centre
            // gives (MaxImageWidth - baseX) / 2 and right gives MaxImageWidth - baseX, so with
            // MaxImageWidth 576 and baseX 0 the anchors are 288 and 576.
            if (TextAlign == SKTextAlign.Center)
            {
                return (MaxImageWidth - baseX) / 2;
            }
            else if (TextAlign == SKTextAlign.Right)
            {
                return MaxImageWidth - baseX;
            }
            return baseX;
        }

        /// <summary>
        /// Returns a new bitmap of the given size on white with the old bitmap drawn at the origin;
        /// sizes are truncated to whole pixels, and a smaller size crops the old content.
        /// </summary>
        private SKBitmap NewImage(SKBitmap bitmap, SKSize size)
        {
            var oldBitmap = bitmap;
            var bitmapNew = new SKBitmap((int)size.Width, (int)size.Height);
            using (var canvas = new SKCanvas(bitmapNew))
            {
                canvas.Clear(SKColors.White);
                canvas.DrawBitmap(oldBitmap, new SKPoint(0, 0));
            }
            return bitmapNew;
        }

        /// <summary>
        /// Size is kept to at most two decimals, so Arial at 16 px, bold and antialiased gives
        /// "Arial|16|b1|i0|u0|aa1".
        /// </summary>
        private string BuildFontKey(string family, float sizePx, bool bold, bool italic, bool underline, bool antialias)
        {
            return $"{family}|{sizePx:0.##}|b{(bold ? 1 : 0)}|i{(italic ? 1 : 0)}|u{(underline ? 1 : 0)}|aa{(antialias ? 1 : 0)}";
        }

        private string BuildTypefaceKey(string family, bool bold, bool italic)
        {
            return $"{family}|b{(bold ? 1 : 0)}|i{(italic ? 1 : 0)}";
        }

        /// <summary>
        /// A family that cannot be resolved, or any exception while resolving it, falls back to
        /// SKTypeface.Default, which is then cached under the requested key.
        /// </summary>
        private SKTypeface GetOrCreateTypeface(string family, bool bold, bool italic)
        {
            var key = BuildTypefaceKey(family, bold, italic);
            if (_typefaceCache.TryGetValue(key, out var tf))
            {
                return tf;
            }

            try
            {
                tf = SKTypeface.FromFamilyName(family,
                    bold ? SKFontStyleWeight.Bold : SKFontStyleWeight.Normal,
                    SKFontStyleWidth.Normal,
                    italic ? SKFontStyleSlant.Italic : SKFontStyleSlant.Upright)
                     ?? SKTypeface.Default;
            }
            catch
            {
                tf = SKTypeface.Default;
            }

            _typefaceCache[key] = tf;
            TrimCachesIfNeeded();
            return tf;
        }

        /// <summary>
        /// Font keys always use underline off and antialias on, since those two only select the
        /// paint.
        /// </summary>
        private SKFont GetOrCreateFont(string family, float sizePx, bool bold, bool italic)
        {
            var key = BuildFontKey(family, sizePx, bold, italic, false, true);
            if (_fontCache.TryGetValue(key, out var font))
            {
                return font;
            }

            var tf = GetOrCreateTypeface(family, bold, italic);
            font = new SKFont(tf, sizePx, 1f, 0f);
            _fontCache[key] = font;
            TrimCachesIfNeeded();
            return font;
        }

        /// <summary>
        /// Paints share the font's typeface and size; underline only sets StrokeWidth to at least 1
        /// px or 8 percent of the size, 1.28 for 16 px.
        /// </summary>
        private SKPaint GetOrCreatePaint(string family, float sizePx, bool bold, bool italic, bool underline, bool antialias)
        {
            var key = BuildFontKey(family, sizePx, bold, italic, underline, antialias);
            if (_paintCache.TryGetValue(key, out var paint))
            {
                return paint;
            }

            var font = GetOrCreateFont(family, sizePx, bold, italic);
            paint = new SKPaint
            {
                Typeface = font.Typeface,
                TextSize = font.Size,
                IsAntialias = antialias,
                Color = SKColors.Black,
                IsStroke = false,
                StrokeWidth = underline ? Math.Max(1f, font.Size * 0.08f) : 0f
            };

            _paintCache[key] = paint;
            TrimCachesIfNeeded();
            return paint;
        }

        /// <summary>
        /// When the three caches together hold more than _maxCacheEntries (128), each round removes
        /// and disposes one entry from every non-empty cache until the total is back at or under
        /// the limit. ConcurrentDictionary gives no key order, so which entry goes is arbitrary.
        /// </summary>
        private void TrimCachesIfNeeded()
        {
            lock (_cacheTrimLock)
            {
                var sum = _typefaceCache.Count + _fontCache.Count + _paintCache.Count;
                if (sum <= _maxCacheEntries)
                {
                    return;
                }

                while (_typefaceCache.Count + _fontCache.Count + _paintCache.Count > _maxCacheEntries)
                {
                    if (_paintCache.Count > 0)
                    {
                        var k = _paintCache.Keys.FirstOrDefault();
                        if (k != null && _paintCache.TryRemove(k, out var p))
                        {
                            p.Dispose();
                        }
                    }
                    if (_fontCache.Count > 0)
                    {
                        var k = _fontCache.Keys.FirstOrDefault();
                        if (k != null && _fontCache.TryRemove(k, out var f))
                        {
                            f.Dispose();
                        }
                    }
                    if (_typefaceCache.Count > 0)
                    {
                        var k = _typefaceCache.Keys.FirstOrDefault();
                        if (k != null && _typefaceCache.TryRemove(k, out var tf))
                        {
                            tf.Dispose();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Disposes and clears every cached paint, font and typeface under the trim lock; later
        /// drawing rebuilds them on demand.
        /// </summary>
        private void InvalidateFontCache()
        {
            lock (_cacheTrimLock)
            {
                foreach (var kvp in _paintCache)
                {
                    kvp.Value.Dispose();
                }
                _paintCache.Clear();
                foreach (var kvp in _fontCache)
                {
                    kvp.Value.Dispose();
                }
                _fontCache.Clear();
                foreach (var kvp in _typefaceCache)
                {
                    kvp.Value.Dispose();
                }
                _typefaceCache.Clear();
            }
        }

        private void DisposeFontCaches()
        {
            InvalidateFontCache();
        }

        /// <summary>
        /// The family is always Arial; the size is FontSettings.CharSize in points, converted at 96
        /// dpi.
        /// </summary>
        private SKFont TextFont
        {
            get
            {
                var family = "Arial";
                var sizePx = PointsToPixels(FontSettings.CharSize);
                var bold = FontSettings?.Bold ?? false;
                var italic = FontSettings?.Italic ?? false;
                return GetOrCreateFont(family, sizePx, bold, italic);
            }
        }

        /// <summary>
        /// Same inputs as TextFont plus Underline and Smoothing, which pick the paint.
        /// </summary>
        private SKPaint SKPaint
        {
            get
            {
                var family = "Arial";
                float sizePx = PointsToPixels(FontSettings.CharSize);
                var bold = FontSettings?.Bold ?? false;
                var italic = FontSettings?.Italic ?? false;
                var underline = FontSettings?.Underline ?? false;
                var antialias = FontSettings?.Smoothing ?? false;
                return GetOrCreatePaint(family, sizePx, bold, italic, underline, antialias);
            }
        }

        /// <summary>
        /// 12 points give 16 pixels, 9 points give 12.
        /// </summary>
        static float PointsToPixels(float fontSizeInPoints, float dpi = 96)
        {
            // 1 точка = 1/72 дюйма
            // Пиксели = Точки * (DPI / 72)
            return fontSizeInPoints * (dpi / 72f);
        }

        /// <summary>
        /// Centre and Right map to Skia alignments; every other value draws left aligned.
        /// </summary>
        private SKTextAlign TextAlign
        {
            get
            {
                var type = FontSettings.AlignType switch
                {
                    AlignType.Centre => SKTextAlign.Center,
                    AlignType.Right => SKTextAlign.Right,
                    AlignType.Left => SKTextAlign.Left,
                    _ => SKTextAlign.Left,
                };
                return type;
            }
        }

        public int PrinterMarginLeft { get; set; }
        public int PrinterMarginRight { get; set; }

        /// <summary>
        /// Measures text against the remaining width MaxImageWidth - _offsetX (at least 1) with the
        /// same wrapping rules as DrawString. Height is one lineHeight per line, so two lines at 16
        /// px give 38.4; an empty string gives width 1 and the font size as height.
        /// </summary>
        private SKSize CalcSize(string item, SKFont textFont)
        {
            // Обработка пустых строк
            if (string.IsNullOrEmpty(item))
            {
                return new SKSize(1, textFont.Size);
            }

            // Параметры
            float totalHeight = 0; // Общая высота текста с учётом переносов
            float lineHeight = textFont.Size * 1.2f; // Межстрочный интервал
            float maxLineWidth = MaxImageWidth - _offsetX > 0 ? MaxImageWidth - _offsetX : 1;
            float maxCalculatedWidth = 0; // Максимальная ширина строки после переноса

            // Деление текста на слова с учётом разделителей
            var words = item.SplitWithSeparator(' ');
            string currentLine = "";

            foreach (var word in words)
            {
                var wordWidth = textFont.MeasureText(word);

                if (wordWidth > maxLineWidth)
                {
                    // Обработка слов, которые сами по себе длиннее строки
                    string partialWord = "";
                    foreach (var c in word)
                    {
                        var testChar = partialWord + c;
                        var charWidth = textFont.MeasureText(testChar);

                        if (charWidth > maxLineWidth)
                        {
                            totalHeight += lineHeight; // Переход на новую строку
                            partialWord = c.ToString();
                        }
                        else
                        {
                            partialWord = testChar;
                        }
                    }

                    currentLine = partialWord; // Сохранение последней строки
                }
                else
                {
                    // Попытка добавить слово в текущую строку
                    var testLine = string.IsNullOrEmpty(currentLine) ? word : currentLine + (currentLine.EndsWith(' ') ? string.Empty : " ") + word;
                    var testWidth = textFont.MeasureText(testLine);

                    if (testWidth > maxLineWidth && !string.IsNullOrEmpty(currentLine))
                    {
                        // Перенос строки
                        totalHeight += lineHeight;
                        maxCalculatedWidth = testWidth;
                        currentLine = word;
                    }
                    else
                    {
                        currentLine = testLine;
                    }
                }
            }

            // Учёт последней строки
            totalHeight += lineHeight;

            // The returned width is that of the last line only, plus a trailing space when the
            // input ends with one, so "Sum: " followed by "10" on the same line keeps the gap.
            var maxWidthCalc = textFont.MeasureText(item.EndsWith(' ') && !currentLine.EndsWith(' ') ? currentLine + " " : currentLine, out var rect);
            maxCalculatedWidth = maxWidthCalc;
            return new SKSize(maxCalculatedWidth, totalHeight);
        }

        /// <summary>
        /// Port teardown runs only while the port is open: the status thread gets ExitEvent and up
        /// to two seconds to stop, the port is disposed, states return to defaults, the serial
        /// reservation for PortName is released and identity strings are cleared. Font caches are
        /// disposed in every case.
        /// </summary>
        public virtual void Dispose()
        {
            if (IsOpen)
            {
                if (StatusCodeThread != null && StatusCodeThread.IsAlive)
                {
                    ExitEvent.Set();
                    StatusCodeThread.Join(TimeSpan.FromSeconds(2));
                    StatusCodeThread = null;
                }
                Printer?.Dispose();
                SetDefaultPrinterStates();
                SerialPortManager.ReleasePort(PortName);
                RomVersionId = string.Empty;
                FirmwareVersion = string.Empty;
                ManufacturerName = string.Empty;
                SerialNumber = string.Empty;
                ModelName = string.Empty;
            }
            DisposeFontCaches();
        }

        /// <summary>
        /// Each flagged event is posted through AsyncOperation or raised on the calling thread,
        /// depending on CallEventsAsync, in the order printer state, error, cover, paper feed,
        /// paper sensor. All flags are cleared afterwards, so each flag yields one event per call.
        /// </summary>
        public void CallEvents()
        {
            if (CallPrinterStateChangedEvent)
            {
                Logger.Information($"CallEvents PrinterState:{PrinterState}, CallEventsAsync:{CallEventsAsync}");
                if (CallEventsAsync)
                {
                    AsyncOperation.Post(OnPrinterStateChangedSendCallback, default);
                }
                else
                {
                    OnPrinterStateChanged();
                }
            }

            if (CallErrorEvent)
            {
                if (CallEventsAsync)
                {
                    AsyncOperation.Post(OnErrorSendCallback, default);
                }
                else
                {
                    OnError();
                }
            }

            if (CallCoverStateChangedEvent)
            {
                if (CallEventsAsync)
                {
                    AsyncOperation.Post(OnCoverStateChangedSendCallback, default);
                }
                else
                {
                    OnCoverStateChanged();
                }
            }

            if (CallPaperFeedEvent)
            {
                if (CallEventsAsync)
                {
                    AsyncOperation.Post(OnPaperFeedSendCallback, default);
                }
                else
                {
                    OnPaperFeed();
                }
            }

            if (CallPaperSensorStateChangedEvent)
            {
                if (CallEventsAsync)
                {
                    AsyncOperation.Post(OnPaperSensorStateChangedSendCallback, default);
                }
                else
                {
                    OnPaperSensorStateChanged();
                }
            }

            CallPrinterStateChangedEvent = false;
            CallErrorEvent = false;
            CallCoverStateChangedEvent = false;
            CallPaperFeedEvent = false;
            CallPaperSensorStateChangedEvent = false;
        }

        /// <summary>
        /// Odd-length input gets a leading zero, then every two digits become one byte: "12345"
        /// becomes "012345" and gives 1, 23, 45. Non-digit characters make Convert.ToByte throw.
        /// </summary>
        protected List<byte> EncodeTextToBarcode128(string digits)
        {
            var bytes = new List<byte>();

            if (digits.Length % 2 == 1)
            {
                digits = "0" + digits;
            }

            var sb = new StringBuilder();
            sb.Capacity = 2;
            for (var i = 0; i < digits.Length; i++)
            {
                sb.Append(digits[i]);
                if (sb.Length >= 2 || i == digits.Length - 1)
                {
                    bytes.Add(Convert.ToByte(sb.ToString()));
                    sb.Length = 0;
                }
            }
            return bytes;
        }

        // 4. Отцентрированная картинка bitmap -> bitmap
        public SKBitmap CenterPicture(SKBitmap image)
        {
            // Images at least MaxImageWidth wide are returned as they are; narrower ones are drawn
            // on a white bitmap of that width at (MaxImageWidth - width) / 2, so 188 for a
            // 200-pixel image when MaxImageWidth is 576. Height is unchanged.
            var newWidth = MaxImageWidth;

            // Проверка на существующую ширину изображения
            if (image.Width >= newWidth)
            {
                return image;
            }

            // Вычисляем смещение для центрирования
            var centerOffset = (newWidth - image.Width) / 2;

            // Создаем новое изображение
            var newBitmap = new SKBitmap(newWidth, image.Height);

            // Используем SKCanvas для рисования
            using (var canvas = new SKCanvas(newBitmap))
            {
                // Заполняем изображение белым цветом
                canvas.Clear(SKColors.White);

                // Рисуем исходное изображение на центральной позиции
                canvas.DrawBitmap(image, centerOffset, 0);
            }
            return newBitmap;
        }

        /// <summary>
        /// Returns the same instance when both margins are zero or the image plus the left margin
        /// exceeds _maxWidth; otherwise a white bitmap of width + left + right holds the image at X
        /// equal to the left margin. A 400-wide image with 39 on each side becomes 478 wide.
        /// </summary>
        public SKBitmap AddMarginToPicture(SKBitmap image, int marginLeft, int marginRight)
        {
            // Проверяем существующую ширину изображения
            if (image.Width + marginLeft > _maxWidth || (marginLeft == 0 && marginRight == 0))
            {
                return image;
            }

            // Создаём новый Bitmap с отступами
            var newBitmap = new SKBitmap(image.Width + marginLeft + marginRight, image.Height);

            // Используем SKCanvas для добавления отступов
            using (var canvas = new SKCanvas(newBitmap))
            {
                // Заполняем изображение белым цветом
                canvas.Clear(SKColors.White);

                // Рисуем левый отступ (пустое место)
                if (marginLeft > 0)
                {
                    using var leftMargin = new SKBitmap(marginLeft, image.Height);
                    canvas.DrawBitmap(leftMargin, new SKPoint(0, 0));
                }

                // Рисуем исходное изображение со смещением
                canvas.DrawBitmap(image, new SKPoint(marginLeft, 0));

                // Рисуем правый отступ (пустое место)
                if (marginRight > 0)
                {
                    using var rightMargin = new SKBitmap(marginRight, image.Height);
                    canvas.DrawBitmap(rightMargin, new SKPoint(image.Width + marginLeft, 0));
                }
            }
            return newBitmap;
        }

        // 6. Конвертируем изображение в монохромное bitmap -> bitmap
        public SKBitmap ConvertToMonochrome(SKBitmap originalBitmap)
        {
            // The colour matrix mixes the channels and the result is drawn over white, so
            // transparent areas turn white; no black and white cut is made here, GetImageData
            // makes it by testing the red value.
            var monochromeBitmap = new SKBitmap(originalBitmap.Width, originalBitmap.Height);

            // Рисуем изображение с цветовой фиксацией (SKColorFilter)
            using (var canvas = new SKCanvas(monochromeBitmap))
            {
                // Заливаем белым фоном
                canvas.Clear(SKColors.White);

                // Choose a color matrix filter to remove color and create a grayscale effect
                float[] colorMatrix = {
                0.3f, 0.59f, 0.11f, 0, 0,  // Red channel
                0.3f, 0.59f, 0.11f, 0, 0,  // Green channel
                0.3f, 0.59f, 0.11f, 0, 0,  // Blue channel
                0, 0, 0, 1, 0   // Alpha channel
            };
                using var colorFilter = SKColorFilter.CreateColorMatrix(colorMatrix);

                // Construct a filter that processes the origin bitmap with colorFilter
                using var imageFilter = SKImageFilter.CreateColorFilter(colorFilter);

                // Satisfy imageFilter to draw bitmap with SKPaint
                using var paint = new SKPaint
                {
                    ImageFilter = imageFilter
                };

                // Draw a bitmap to the surface.
                canvas.DrawBitmap(originalBitmap, new SKPoint(0, 0), paint);
            }
            return monochromeBitmap;
        }

        /// <summary>
        /// Преобразует Bitmap в массив байтов для команды ESC *
        /// </summary>
        /// <param name="bitmap">Монохромное изображение в формате SKBitmap</param>
        /// <param name="m">Режим печати: 0, 1, 32, 33</param>
        /// <returns>Массив байтов для команды ESC *</returns>
        public byte[] GetImageData(SKBitmap bitmap, int m = 33)
        {
            // Writes one five-byte header per band with the width as low and high byte (576 gives
            // 64 and 2), then for every column dotHeight / 8 bytes, the top pixel in the highest
            // bit and a pixel with red below 128 counting as a dot. Rows past the image end stay
            // 0. A 50-row image with m 33 gives bands at 0, 24 and 48, each 5 + 576 * 3 + 3 bytes
            // when the width is 576.
            using var ms = new System.IO.MemoryStream();

            int width = bitmap.Width;
            int height = bitmap.Height;

            // Инициализация секции изображения
            ms.Write(new byte[] { 27, 51, 0 }, 0, 3);

            // m 0 and 1 use bands of 8 rows; every other value uses 24.
            int dotHeight = (m == 0 || m == 1) ? 8 : 24;

            for (int y = 0; y < height; y += dotHeight)
            {
                ms.Write(new byte[] { 27, 42, (byte)m, (byte)(width & 0xFF), (byte)((width >> 8) & 0xFF) }, 0, 5);

                for (int x = 0; x < width; x++)
                {
                    for (int dy = 0; dy < dotHeight / 8; dy++)
                    {
                        byte dots = 0;

                        for (int i = 0; i < 8; i++)
                        {
                            var yy = y + dy * 8 + i;
                            if (yy < height)
                            {
                                var pixel = bitmap.GetPixel(x, yy);
                                if (pixel.Red < 128) // Проверяем монохромное значение
                                {
                                    dots |= (byte)(1 << (7 - i));
                                }
                            }
                        }
                        ms.WriteByte(dots);
                    }
                }

                ms.Write(new byte[] { 27, 100, 0 }, 0, 3);
            }
            return ms.ToArray();
        }

        /// <summary>
        /// Never throws: failures in Close, Open or Init are only logged. Close disposes the port
        /// and the font caches before Open searches for the port again.
        /// </summary>
        public void Reinit()
        {
            try
            {
                _log.Error("Реініціалізація принтера...");
                Close();
                Open();
                Init();
            }
            catch (Exception e)
            {
                _log.Error("Помилка при реініціалізації принтера.", e);
            }
        }

        /// <summary>
        /// Listeners run before Init, and Init follows every report of Ready, resending init
        /// commands and print parameters.
        /// </summary>
        public void OnPrinterStateChanged()
        {
            PrinterStateChanged?.Invoke(this, EventArgs.Empty);
            //Метод для обробки зміни стану принтера
            if (PrinterState == PrinterState.Ready)
            {
                Init();
            }
        }

        public void OnCoverStateChanged()
        {
            CoverStateChanged?.Invoke(this, EventArgs.Empty);
        }

        public void OnPaperSensorStateChanged()
        {
            PaperSensorStateChanged?.Invoke(this, EventArgs.Empty);
        }

        public void OnPaperFeed()
        {
            PaperFeed?.Invoke(this, EventArgs.Empty);
        }

        public void OnError()
        {
            Error?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// These SendOrPostCallback adapters let AsyncOperation.Post raise the events; the argument
        /// is ignored.
        /// </summary>
        public void OnPrinterStateChangedCallback(object arg)
        {
            OnPrinterStateChanged();
        }

        public void OnCoverStateChangedCallback(object arg)
        {
            OnCoverStateChanged();
        }

        public void OnPaperSensorStateChangedCallback(object arg)
        {
            OnPaperSensorStateChanged();
        }

        public void OnPaperFeedCallback(object arg)
        {
            OnPaperFeed();
        }

        public void OnErrorCallback(object arg)
        {
            OnError();
        }

        /// <summary>
        /// Each of these handlers sends one FontSettings value as a single byte after the setting's
        /// command, only when a port exists, text mode is on and the setting has a command; in
        /// image mode the values are read at draw time instead. Send errors are logged and raised
        /// as Error, not thrown back to the setter.
        /// </summary>
        private void OnCharSizeChanged(object? sender, EventArgs eventArgs)
        {
            if (Printer != null && !PrinterTextAsImage && FontSettings.CharSizeCommand != null)
            {
                try
                {
                    Printer.SendCommand(FontSettings.CharSizeCommand, new byte[] { Convert.ToByte(FontSettings.CharSize) });
                }
                catch (Exception exception)
                {
                    Logger.Error(exception.Message, exception);
                    OnError();
                }
            }
        }

        private void OnBoldChanged(object? sender, EventArgs eventArgs)
        {
            if (Printer != null && !PrinterTextAsImage && FontSettings.BoldCommand != null)
            {
                try
                {
                    Printer.SendCommand(FontSettings.BoldCommand, new byte[] { Convert.ToByte(FontSettings.Bold) });
                }
                catch (Exception exception)
                {
                    Logger.Error(exception.Message, exception);
                    OnError();
                }
            }
        }

        private void OnItalicChanged(object? sender, EventArgs eventArgs)
        {
            if (Printer != null && !PrinterTextAsImage && FontSettings.ItalicCommand != null)
            {
                try
                {
                    Printer.SendCommand(FontSettings.ItalicCommand, new byte[] { Convert.ToByte(FontSettings.Italic) });
                }
                catch (Exception exception)
                {
                    Logger.Error(exception.Message, exception);
                    OnError();
                }
            }
        }

        private void OnUnderlineChanged(object? sender, EventArgs eventArgs)
        {
            if (Printer != null && !PrinterTextAsImage && FontSettings.UnderlineCommand != null)
            {
                try
                {
                    Printer.SendCommand(FontSettings.UnderlineCommand, new byte[] { Convert.ToByte(FontSettings.Underline) });
                }
                catch (Exception exception)
                {
                    Logger.Error(exception.Message, exception);
                    OnError();
                }
            }
        }

        private void OnCharSpacingChanged(object? sender, EventArgs eventArgs)
        {
            if (Printer != null && !PrinterTextAsImage && FontSettings.CharSpacingCommand != null)
            {
                try
                {
                    // A value outside 0 to 255 cannot fit the byte; the PrinterException is caught
                    // just below, so it only logs and raises Error.
                    if (FontSettings.CharSpacing < 0 || FontSettings.CharSpacing > 255)
                    {
                        throw new PrinterException(StatusCode.CharacterSpacingOutOfRange);
                    }
                    Printer.SendCommand(FontSettings.CharSpacingCommand, new byte[] { Convert.ToByte(FontSettings.CharSpacing) });
                }
                catch (Exception exception)
                {
                    Logger.Error(exception.Message, exception);
                    OnError();
                }
            }
        }

        private void OnAlignTypeChanged(object? sender, EventArgs eventArgs)
        {
            if (Printer != null && !PrinterTextAsImage && FontSettings.AlignTypeCommand != null)
            {
                try
                {
                    Printer.SendCommand(FontSettings.AlignTypeCommand, new byte[] { Convert.ToByte(FontSettings.AlignType) });
                }
                catch (Exception exception)
                {
                    Logger.Error(exception.Message, exception);
                    OnError();
                }
            }
        }

        private void OnFontChanged(object? sender, EventArgs eventArgs)
        {
            if (Printer != null && !PrinterTextAsImage && FontSettings.FontCommand != null)
            {
                try
                {
                    Printer.SendCommand(FontSettings.FontCommand, new byte[] { Convert.ToByte(FontSettings.Font) });
                }
                catch (Exception exception)
                {
                    Logger.Error(exception.Message, exception);
                    OnError();
                }
            }
        }

        private void OnRotationChanged(object? sender, EventArgs eventArgs)
        {
            if (Printer != null && !PrinterTextAsImage && FontSettings.RotationCommand != null)
            {
                try
                {
                    Printer.SendCommand(FontSettings.RotationCommand, new byte[] { Convert.ToByte(FontSettings.Rotation) });
                }
                catch (Exception exception)
                {
                    Logger.Error(exception.Message, exception);
                    OnError();
                }
            }
        }

        private void OnInvertingChanged(object? sender, EventArgs eventArgs)
        {
            if (Printer != null && !PrinterTextAsImage && FontSettings.InvertingCommand != null)
            {
                try
                {
                    Printer.SendCommand(FontSettings.InvertingCommand, new byte[] { Convert.ToByte(FontSettings.Inverting) });
                }
                catch (Exception exception)
                {
                    Logger.Error(exception.Message, exception);
                    OnError();
                }
            }
        }

        private void OnSmoothingChanged(object? sender, EventArgs eventArgs)
        {
            if (Printer != null && !PrinterTextAsImage && FontSettings.SmoothingCommand != null)
            {
                try
                {
                    Printer.SendCommand(FontSettings.SmoothingCommand, new byte[] { Convert.ToByte(FontSettings.Smoothing) });
                }
                catch (Exception exception)
                {
                    Logger.Error(exception.Message, exception);
                    OnError();
                }
            }
        }

        private void OnCharacterCodeChanged(object? sender, EventArgs eventArgs)
        {
            if (Printer != null && !PrinterTextAsImage && FontSettings.CharacterCodeCommand != null)
            {
                try
                {
                    Printer.SendCommand(FontSettings.CharacterCodeCommand, new byte[] { Convert.ToByte(FontSettings.CharacterCode) });
                }
                catch (Exception exception)
                {
                    Logger.Error(exception.Message, exception);
                    OnError();
                }
            }
        }

        private void OnCharSetChanged(object sender, EventArgs eventArgs)
        {
            if (Printer != null && !PrinterTextAsImage && FontSettings.CharSetCommand != null)
            {
                try
                {
                    // The char set value is sent as it is, without the byte conversion the other
                    // handlers use.
                    Printer.SendCommand(FontSettings.CharSetCommand, FontSettings.CharSet);
                }
                catch (Exception exception)
                {
                    Logger.Error(exception.Message, exception);
                    OnError();
                }
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Every non-Windows system gets LinuxUSBPrinter; Windows gets WindowsUSBPrinter.
        /// </summary>
        protected IPrinterPort GetPrinter()
        {
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                return new LinuxUSBPrinter();
            }
            else
            {
                return new WindowsUSBPrinter();
            }
        }
    }
}
