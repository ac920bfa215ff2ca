/*
 * Holds the barcode scanner's configuration as values that bound views can edit and watch: beeps,
 * serial line framing, keyboard layout, sensitivity, illumination, decode timing, scanning mode, a
 * decoding area and which symbology families are on. Every property works the same way. The getter
 * returns its private field. The setter returns early when the new value equals the stored one;
 * otherwise it stores the value and calls NotifyPropertyChanged, passing the property's name as a
 * string literal. No setter validates its value or relates it to another, so any value of the
 * field's type is accepted. The field initializers are the defaults a new instance starts with.
 */
using System;
using System.ComponentModel;
using Interfaces.BarcodeReader.Enums;

namespace Galdelin.Kiosk.Modules.SettingsConfig.Sections
{
    /// <summary>
    /// The class declares no constructor, so a fresh instance carries only the field initializer
    /// defaults. Code that builds one from stored settings must assign every property whose value
    /// should differ from those defaults.
    /// </summary>
    public class BarcodeReaderSettings : INotifyPropertyChanged
    {
        #region Fields

        /// <summary>
        /// Starts true. Like every field with an initializer here, this is the value a new instance
        /// reports before any setter runs.
        /// </summary>
        private bool _enableTimeoutBetweenSameDecodes = true;

        /// <summary>
        /// No initializer, so UseBarcodeReader reads false until it is set.
        /// </summary>
        private bool _useBarcodeReader;

        /// <summary>
        /// Starts at BeepType.Beep2700Hz. The property below shares the name BeepType with its enum
        /// type, which C# allows, and this initializer still resolves to the enum member.
        /// </summary>
        private BeepType _beepType = BeepType.Beep2700Hz;

        /// <summary>
        /// No initializer, so it starts at default(BeepVolume), the enum's 0 value. The same holds
        /// for _convertCase, _parityCheck, _dataBits, _stopBits, _uSBCountryKeyboardType,
        /// _illumination, _goodReadVoicePromptVolume and _areaDecoding.
        /// </summary>
        private BeepVolume _beepVolume;

        private ConvertCase _convertCase;

        private ParityCheck _parityCheck;

        private DataBits _dataBits;

        private StopBits _stopBits;

        private USBCountryKeyboardType _uSBCountryKeyboardType;

        /// <summary>
        /// Starts at Sensitivity.S8Normal rather than the enum's 0 value.
        /// </summary>
        private Sensitivity _sensitivity = Sensitivity.S8Normal;

        /// <summary>
        /// Declared uint, so it can hold far larger values than the two ushort timeouts below.
        /// Default 5000, and 0 is accepted.
        /// </summary>
        private uint _decodeSessionTimeout = 5000;

        /// <summary>
        /// Declared ushort, so the largest value it can hold is 65535. Default 200.
        /// </summary>
        private ushort _timeoutBetweenDecodes = 200;

        /// <summary>
        /// Default 3000, against 200 for _timeoutBetweenDecodes. The two are stored and notified
        /// separately and never compared with each other.
        /// </summary>
        private ushort _timeoutBetweenDecodesSameBarcode = 3000;

        private Illumination _illumination;

        /// <summary>
        /// This flag and _powerOnBeep both start true, so a new instance has both beep options
        /// switched on.
        /// </summary>
        private bool _enableGoodReadBeep = true;

        private bool _powerOnBeep = true;

        /// <summary>
        /// Starts false.
        /// </summary>
        private bool _transmitProgrammingBarcodeData;

        /// <summary>
        /// Uses the same BeepVolume enum as _beepVolume but is stored and notified separately, so
        /// changing one never changes the other.
        /// </summary>
        private BeepVolume _goodReadVoicePromptVolume;

        /// <summary>
        /// Starts at Modes.PowerOff. The field and the ScanerMode property keep that spelling as it
        /// stands.
        /// </summary>
        private Modes _scanerMode = Modes.PowerOff;

        private AreaDecoding _areaDecoding;

        /// <summary>
        /// The four area bounds start at 40 top, 60 bottom, 40 left and 60 right. Each is limited
        /// only by byte's 0 to 255 range, and each setter checks only its own value.
        /// </summary>
        private byte _topAreaDecoding = 40;

        private byte _bottomAreaDecoding = 60;

        private byte _leftAreaDecoding = 40;

        private byte _rightAreaDecoding = 60;

        /// <summary>
        /// Backs Enable1DSymbologies, just as _nable2DSymbologies backs Enable2DSymbologies. Both
        /// start true.
        /// </summary>
        private bool _nable1DSymbologies = true;

        private bool _nable2DSymbologies = true;

        /// <summary>
        /// Starts false.
        /// </summary>
        private bool _enableVideoReverse;

        #endregion

        #region Properties

        /// <summary>
        /// The equality check in each setter keeps a write of the current value silent. A two-way
        /// binding that writes back what it just read therefore raises no extra PropertyChanged.
        /// </summary>
        public bool UseBarcodeReader
        {
            get
            {
                return _useBarcodeReader;
            }
            set
            {
                if (_useBarcodeReader == value)
                {
                    return;
                }

                _useBarcodeReader = value;
                // The literal must match the property name exactly. A view bound to
                // UseBarcodeReader refreshes only when the event carries that string, so renaming
                // a property without changing its literal leaves bindings stale.
                NotifyPropertyChanged("UseBarcodeReader");
            }
        }

        public bool EnableTimeoutBetweenSameDecodes
        {
            get
            {
                return _enableTimeoutBetweenSameDecodes;
            }
            set
            {
                if (_enableTimeoutBetweenSameDecodes == value)
                {
                    return;
                }

                _enableTimeoutBetweenSameDecodes = value;
                NotifyPropertyChanged("EnableTimeoutBetweenSameDecodes");
            }
        }

        public bool PowerOnBeep
        {
            get
            {
                return _powerOnBeep;
            }
            set
            {
                if (_powerOnBeep == value)
                {
                    return;
                }

                _powerOnBeep = value;
                NotifyPropertyChanged("PowerOnBeep");
            }
        }

        public bool EnableGoodReadBeep
        {
            get
            {
                return _enableGoodReadBeep;
            }
            set
            {
                if (_enableGoodReadBeep == value)
                {
                    return;
                }

                _enableGoodReadBeep = value;
                NotifyPropertyChanged("EnableGoodReadBeep");
            }
        }

        /// <summary>
        /// The property and its type are both named BeepType. Inside the setter, _beepType == value
        /// compares enum values as usual.
        /// </summary>
        public BeepType BeepType
        {
            get
            {
                return _beepType;
            }
            set
            {
                if (_beepType == value)
                {
                    return;
                }

                _beepType = value;
                NotifyPropertyChanged("BeepType");
            }
        }

        public BeepVolume BeepVolume
        {
            get
            {
                return _beepVolume;
            }
            set
            {
                if (_beepVolume == value)
                {
                    return;
                }

                _beepVolume = value;
                NotifyPropertyChanged("BeepVolume");
            }
        }

        public ConvertCase ConvertCase
        {
            get
            {
                return _convertCase;
            }
            set
            {
                if (_convertCase == value)
                {
                    return;
                }

                _convertCase = value;
                NotifyPropertyChanged("ConvertCase");
            }
        }

        /// <summary>
        /// Parity, DataBits and StopBits together describe a serial line's framing. All three start
        /// at their enum's 0 value and are set independently, with nothing checking that they fit
        /// together.
        /// </summary>
        public ParityCheck ParityCheck
        {
            get
            {
                return _parityCheck;
            }
            set
            {
                if (_parityCheck == value)
                {
                    return;
                }

                _parityCheck = value;
                NotifyPropertyChanged("ParityCheck");
            }
        }

        public DataBits DataBits
        {
            get
            {
                return _dataBits;
            }
            set
            {
                if (_dataBits == value)
                {
                    return;
                }

                _dataBits = value;
                NotifyPropertyChanged("DataBits");
            }
        }

        public StopBits StopBits
        {
            get
            {
                return _stopBits;
            }
            set
            {
                if (_stopBits == value)
                {
                    return;
                }

                _stopBits = value;
                NotifyPropertyChanged("StopBits");
            }
        }

        /// <summary>
        /// Any uint is stored as given, including 0. Only a write equal to the current value is
        /// ignored.
        /// </summary>
        public uint DecodeSessionTimeout
        {
            get
            {
                return _decodeSessionTimeout;
            }
            set
            {
                if (_decodeSessionTimeout == value)
                {
                    return;
                }

                _decodeSessionTimeout = value;
                NotifyPropertyChanged("DecodeSessionTimeout");
            }
        }

        public ushort TimeoutBetweenDecodes
        {
            get
            {
                return _timeoutBetweenDecodes;
            }
            set
            {
                if (_timeoutBetweenDecodes == value)
                {
                    return;
                }

                _timeoutBetweenDecodes = value;
                NotifyPropertyChanged("TimeoutBetweenDecodes");
            }
        }

        /// <summary>
        /// Writing 3000 over 3000 raises nothing. Any other value, including 0, is stored and
        /// raises a change named TimeoutBetweenDecodesSameBarcode.
        /// </summary>
        public ushort TimeoutBetweenDecodesSameBarcode
        {
            get
            {
                return _timeoutBetweenDecodesSameBarcode;
            }
            set
            {
                if (_timeoutBetweenDecodesSameBarcode == value)
                {
                    return;
                }

                _timeoutBetweenDecodesSameBarcode = value;
                NotifyPropertyChanged("TimeoutBetweenDecodesSameBarcode");
            }
        }

        public USBCountryKeyboardType USBCountryKeyboardType
        {
            get
            {
                return _uSBCountryKeyboardType;
            }
            set
            {
                if (_uSBCountryKeyboardType == value)
                {
                    return;
                }

                _uSBCountryKeyboardType = value;
                NotifyPropertyChanged("USBCountryKeyboardType");
            }
        }

        public Illumination Illumination
        {
            get
            {
                return _illumination;
            }
            set
            {
                if (_illumination == value)
                {
                    return;
                }

                _illumination = value;
                NotifyPropertyChanged("Illumination");
            }
        }

        public Sensitivity Sensitivity
        {
            get
            {
                return _sensitivity;
            }
            set
            {
                if (_sensitivity == value)
                {
                    return;
                }

                _sensitivity = value;
                NotifyPropertyChanged("Sensitivity");
            }
        }

        public bool TransmitProgrammingBarcodeData
        {
            get
            {
                return _transmitProgrammingBarcodeData;
            }
            set
            {
                if (_transmitProgrammingBarcodeData == value)
                {
                    return;
                }

                _transmitProgrammingBarcodeData = value;
                NotifyPropertyChanged("TransmitProgrammingBarcodeData");
            }
        }

        public BeepVolume GoodReadVoicePromptVolume
        {
            get
            {
                return _goodReadVoicePromptVolume;
            }
            set
            {
                if (_goodReadVoicePromptVolume == value)
                {
                    return;
                }

                _goodReadVoicePromptVolume = value;
                NotifyPropertyChanged("GoodReadVoicePromptVolume");
            }
        }

        /// <summary>
        /// The event name keeps the property's ScanerMode spelling, so bindings must use that
        /// spelling too.
        /// </summary>
        public Modes ScanerMode
        {
            get
            {
                return _scanerMode;
            }
            set
            {
                if (_scanerMode == value)
                {
                    return;
                }

                _scanerMode = value;
                NotifyPropertyChanged("ScanerMode");
            }
        }

        public AreaDecoding AreaDecoding
        {
            get
            {
                return _areaDecoding;
            }
            set
            {
                if (_areaDecoding == value)
                {
                    return;
                }

                _areaDecoding = value;
                NotifyPropertyChanged("AreaDecoding");
            }
        }

        /// <summary>
        /// A change to one area bound notifies only that bound's name. A view showing all four must
        /// listen for each name separately.
        /// </summary>
        public byte TopAreaDecoding
        {
            get
            {
                return _topAreaDecoding;
            }
            set
            {
                if (_topAreaDecoding == value)
                {
                    return;
                }

                _topAreaDecoding = value;
                NotifyPropertyChanged("TopAreaDecoding");
            }
        }

        public byte BottomAreaDecoding
        {
            get
            {
                return _bottomAreaDecoding;
            }
            set
            {
                if (_bottomAreaDecoding == value)
                {
                    return;
                }

                _bottomAreaDecoding = value;
                NotifyPropertyChanged("BottomAreaDecoding");
            }
        }

        public byte LeftAreaDecoding
        {
            get
            {
                return _leftAreaDecoding;
            }
            set
            {
                if (_leftAreaDecoding == value)
                {
                    return;
                }

                _leftAreaDecoding = value;
                NotifyPropertyChanged("LeftAreaDecoding");
            }
        }

        public byte RightAreaDecoding
        {
            get
            {
                return _rightAreaDecoding;
            }
            set
            {
                if (_rightAreaDecoding == value)
                {
                    return;
                }

                _rightAreaDecoding = value;
                NotifyPropertyChanged("RightAreaDecoding");
            }
        }

        /// <summary>
        /// Reads and writes _nable1DSymbologies but notifies as Enable1DSymbologies, the name that
        /// bindings see.
        /// </summary>
        public bool Enable1DSymbologies
        {
            get
            {
                return _nable1DSymbologies;
            }
            set
            {
                if (_nable1DSymbologies == value)
                {
                    return;
                }

                _nable1DSymbologies = value;
                NotifyPropertyChanged("Enable1DSymbologies");
            }
        }

        public bool Enable2DSymbologies
        {
            get
            {
                return _nable2DSymbologies;
            }
            set
            {
                if (_nable2DSymbologies == value)
                {
                    return;
                }

                _nable2DSymbologies = value;
                NotifyPropertyChanged("Enable2DSymbologies");
            }
        }

        public bool EnableVideoReverse
        {
            get
            {
                return _enableVideoReverse;
            }
            set
            {
                if (_enableVideoReverse == value)
                {
                    return;
                }

                _enableVideoReverse = value;
                NotifyPropertyChanged("EnableVideoReverse");
            }
        }

        /// <summary>
        /// The field: target puts NonSerialized on the delegate field behind the event. A
        /// serializer that honours the attribute leaves subscribers out of stored settings.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Protected and virtual, so a derived class can override how changes are announced. The ?.
        /// call does nothing when no view has subscribed, and each raise creates new
        /// PropertyChangedEventArgs.
        /// </summary>
        protected virtual void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
