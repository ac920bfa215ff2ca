/*
 * Holds one receipt printer's settings as a bindable object. Every setter stores a value only when
 * it differs from the current one and then raises PropertyChanged, so bound views refresh without
 * repeated events. The Type string is the only source for PrinterType and IsWindowsPrinter, and
 * these decide whether Name or Port is exposed. PrintAsImage likewise decides whether the margins
 * are exposed. The derived values are marked XmlIgnore, so XML serialization stores only the raw
 * strings, flags and numbers, and the derived values are recomputed on every read.
 */
using Galdelin.Kiosk.Data.Enums;
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Garvifen.BusinessObjects.Printers
{
	/// <summary>
	/// Описание настроек принтера
	/// </summary>
    [Serializable]
    public class PrinterTypeSettings:INotifyPropertyChanged
    {
        #region properties

        /// <summary>
        /// Последний использованный принтер (модель)
        /// </summary>
        public string LastUsedPrinter {
            get
            {
                return this._lastUsedPrinter;
            }
            // LastUsedPrinterType parses this value with Enum.Parse, so it must stay empty or hold
            // a PrinterType name or number, or that read throws.
            set
            {
                if (this._lastUsedPrinter != value)
                {
                    this._lastUsedPrinter = value;
                    this.NotifyPropertyChanged("LastUsedPrinter");
                }
            }
        }

        /// <summary>
        /// Последний использованный порт
        /// </summary>
        public string LastUsedPort {
            get
            {
                return this._lastUsedPort;
            }
            // LastUsedPortName derives from this value through GetPortName on every read.
            set
            {
                if (this._lastUsedPort != value)
                {
                    this._lastUsedPort = value;
                    this.NotifyPropertyChanged("LastUsedPort");
                }
            }
        }

        /// <summary>
        /// Both start empty, so LastUsedPrinterType reads Unknown and LastUsedPortName reads null
        /// until a value is stored.
        /// </summary>
        private string _lastUsedPrinter = string.Empty;
        private string _lastUsedPort = string.Empty;
        
        /// <summary>
        /// Тип принтера
        /// </summary>
        public string Type
        {
            get
            {
                return this._type;
            }
            set
            {
                if (this._type != value)
                {
                    this._type = value;
                    // PrinterType and IsWindowsPrinter are computed from Type, so their
                    // notifications are raised here too; without them, bindings to the derived
                    // values would keep showing the old kind of printer.
                    this.NotifyPropertyChanged("Type");
                    this.NotifyPropertyChanged("PrinterType");
                    this.NotifyPropertyChanged("IsWindowsPrinter");
                }
            }
        }

        /// <summary>
        /// Имя принтера
        /// </summary>
        public string Name
        {
            get
            {
                // The getter returns the name only for a Windows printer and returns null for any
                // other kind, while the setter still stores the value. Type is parsed on each
                // read, so an unparsable Type makes this getter throw.
                if (!IsWindowsPrinter)
                    return null;

                return this._name;
            }
            set
            {
                if (this._name != value)
                {
                    this._name = value;
                    this.NotifyPropertyChanged("Name");
                }
            }
        }


        /// <summary>
        /// Порт принтера
        /// </summary>
        public string Port
        {
            get
            {
                // This mirrors Name: the port is exposed only for non-Windows printers and reads
                // null for a Windows printer, which also makes PortName null.
                if (IsWindowsPrinter)
                    return null;

                return this._port;
            }
            set
            {
                if (this._port != value)
                {
                    this._port = value;
                    this.NotifyPropertyChanged("Port");
                    // PortName is derived from Port, so its notification is raised as well.
                    this.NotifyPropertyChanged("PortName");
                }
            }
        }

        /// <summary>
        /// Использовать команды для печати
        /// </summary>
        public bool UseCommands
        {
            get
            {
                return this._useCommands;
            }
            set
            {
                if (this._useCommands != value)
                {
                    this._useCommands = value;
                    this.NotifyPropertyChanged("UseCommands");
                }    
            }
        }

        /// <summary>
        /// В конце чека отправить команду отрезать чек?
        /// </summary>
        public bool CutAfterPrint
        {
            get
            {
                return this._cutAfterPrint;
            }
            set
            {
                if (this._cutAfterPrint != value)
                {
                    this._cutAfterPrint = value;
                    this.NotifyPropertyChanged("CutAfterPrint");
                }
            }
        }

        /// <summary>
        /// Признак, того печатать чек как картинку
        /// </summary>
        public bool PrintAsImage
        {
            get
            {
                return this._printAsImage;
            }
            set
            {
                if (this._printAsImage != value)
                {
                    this._printAsImage = value;
                    this.NotifyPropertyChanged("PrintAsImage");
                    this.NotifyPropertyChanged("PrinterMarginLeft");
                    this.NotifyPropertyChanged("PrinterMarginRight");
                }
            }
        }

        /// <summary>
        /// Кодировка принтера
        /// </summary>
        public string Encoding
        {
            get
            {
                return this._encoding;
            }
            set
            {
                if (this._encoding != value)
                {
                    this._encoding = value;
                    this.NotifyPropertyChanged("Encoding");
                }
            }
        }

        /// <summary>
        /// Включить либо отключить мониторинг статуса принтера.
        /// </summary>
        public bool CheckStatus
        {
            get
            {
                return this._checkStatus;
            }
            set
            {
                if (this._checkStatus != value)
                {
                    this._checkStatus = value;
                    this.NotifyPropertyChanged("CheckStatus");
                }
            }
        }

        /// <summary>
        /// Размер печатаемых символов.
        /// </summary>
        public int CharSize
        {
            get
            {
                return this._charSize;
            }
            set
            {
                if (this._charSize != value)
                {
                    this._charSize = value;
                    this.NotifyPropertyChanged("CharSize");
                }
            }
        }

        /// <summary>
        /// Defaults: commands, cutting and image printing are off, the encoding is empty, status
        /// monitoring is on and the character size is 16.
        /// </summary>
        private bool _useCommands = false;
        private bool _cutAfterPrint = false;
        private bool _printAsImage = false;
        private string _encoding = string.Empty;
        private bool _checkStatus = true;

        private int _charSize = 16;

        /// <summary>
        /// These hold the raw margins; the public getters return them only while PrintAsImage is
        /// true.
        /// </summary>
        private int _printerMarginLeft;
        private int _printerMarginRight;

		/// <summary>
		/// Левый отступ при печати 
		/// </summary>
		public int PrinterMarginLeft
        { 
            get
            {
                // Margins apply only to image printing. A stored 12 reads as 0 while PrintAsImage
                // is false, and reads as 12 again once it is true; the stored value is never
                // cleared.
                if (!this.PrintAsImage)
                    return 0;

                return this._printerMarginLeft; 
            }
            set
            { 
                if (this._printerMarginLeft != value)
                {
                    this._printerMarginLeft = value;
                    this.NotifyPropertyChanged("PrinterMarginLeft");
                }
            }
        }
        
		/// <summary>
		/// Правый отступ при печати
		/// </summary>
		public int PrinterMarginRight
        {
            get
            {
                // Same gating on PrintAsImage as PrinterMarginLeft.
                if (!this.PrintAsImage)
                    return 0;

                return this._printerMarginRight;
            }
            set
            {
                if (this._printerMarginRight != value)
                {
                    this._printerMarginRight = value;
                    this.NotifyPropertyChanged("PrinterMarginRight");
                }
            }
        }

        /// <summary>
        /// Тип штрих-кода.
        /// </summary>
        public string BarcodeType
        {
            get
            {
                return this._barcodeType;
            }
            set
            {
                if (this._barcodeType != value)
                {
                    this._barcodeType = value;
                    this.NotifyPropertyChanged("BarcodeType");
                }
            }
        }

        #endregion

        #region read-only properties

        /// <summary>
        /// Признак, того, что принтер является Windows-принтером
        /// </summary>
        [XmlIgnore]
        public bool IsWindowsPrinter
        {
            get
            {
                // PrinterType is re-evaluated on each read, so this value follows Type immediately
                // and fails in the same cases.
                return this.PrinterType == PrinterType.WindowsPrinter;
            }
        }


        /// <summary>
        /// Тип принтера.
        /// </summary>
        [XmlIgnore]
        public PrinterType PrinterType
        {
            get
            {
                // A null or empty Type means Custom. Otherwise Enum.Parse is case-sensitive and
                // accepts a member name or a numeric string; any other text throws
                // ArgumentException rather than falling back to Custom.
                var printerType = PrinterType.Custom;
                if (!string.IsNullOrEmpty(this.Type))
                    printerType = (PrinterType)Enum.Parse(typeof(PrinterType), this.Type);

                return printerType;
            }
        }

        /// <summary>
        /// Тип последнего использованного принтера.
        /// </summary>
        [XmlIgnore]
        public PrinterType LastUsedPrinterType
        {
            get
            {
                // Unlike PrinterType, an empty value here yields Unknown rather than Custom.
                var lastUsedPrinterType = PrinterType.Unknown;
                if (!string.IsNullOrEmpty(this.LastUsedPrinter))
                    lastUsedPrinterType = (PrinterType)Enum.Parse(typeof(PrinterType), this.LastUsedPrinter);

                return lastUsedPrinterType;
            }
        }

        /// <summary>
        /// Имя порта для отправки данных в принтер.
        /// </summary>
        [XmlIgnore]
        public string PortName
        {
            get
            {
                return GetPortName(Port);
            }
        }

        /// <summary>
        /// Имя последнего использованного порта для отправки данных в принтер.
        /// </summary>
        [XmlIgnore]
        public string LastUsedPortName
        {
            get
            {
                return GetPortName(LastUsedPort);
            }
        }

        private static string GetPortName(string portName)
        {
            // Null or empty input gives null, and the exact string "Auto" gives null; the check is
            // case-sensitive, so "auto" passes through. Any other value loses every colon: "COM3:"
            // becomes "COM3", and "USB" stays "USB".
            if (string.IsNullOrEmpty(portName))
                return null;

            return !portName.Equals("Auto") ? portName.Replace(":", "") : null;
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Создать новый экземпляр.
        /// </summary>
        public PrinterTypeSettings()
        {
        }
        #endregion

        #region INotifyPropertyChanged members

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// With no subscribers the event is null and nothing is raised. Property names are passed
        /// as literal strings, so renaming a property needs its string updated by hand.
        /// </summary>
        private void NotifyPropertyChanged(string nameValue)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(nameValue));
        }

        #endregion
        private string _name = string.Empty;
        /// <summary>
        /// A fresh instance is a Custom, non-Windows printer, so Name reads null and PortName reads
        /// "USB"; the barcode type starts as "128".
        /// </summary>
        private string _port = "USB";
        private string _type = PrinterType.Custom.ToString();
        private string _barcodeType = "128";

    }
}
