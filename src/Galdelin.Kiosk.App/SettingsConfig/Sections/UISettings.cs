/*
 * Holds the kiosk's screen, theme, scaling and hang-watchdog settings as one XML-serializable
 * object that raises PropertyChanged so bound views and listeners see edits. Most properties pair
 * a backing field that holds the default with a setter that stores the value and notifies only
 * when it differs. A few setters reshape their input. ShiftScreenContentSize rounds and clamps,
 * UiScale clamps, and the two hang-monitoring waits drop values over their caps. Turning
 * WideFormatMonitor on also switches FullScreenMode off. Helper views marked XmlIgnore, such as
 * the TimeSpan forms of the light-theme minutes and the width, height and bit depth of
 * MainDisplayResolution, write through to the stored fields, so only those fields and the
 * DisplayResolution object reach the XML.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using Galdelin.Kiosk.Data.Enums.Settings;

namespace SettingsConfig.Sections
{
    /// <summary>
    /// XmlSerializer writes each public read/write property that lacks XmlIgnore as an element. On
    /// load it first runs the field initialisers and then sets only the elements that are present,
    /// so a missing element keeps the default shown below.
    /// </summary>
    [Serializable]
    public class UISettings : INotifyPropertyChanged
    {
        #region private members
        /// <summary>
        /// These initialisers are the values a new instance starts with, and the values a loaded
        /// file keeps for any setting it omits.
        /// </summary>
        private bool _advertisementPlayerEnabled = false;
        private string _advertisementPlayerMonitor = string.Empty;
        private string _dispatcherMonitor = string.Empty;
        private bool _showMousePointer = true;
        private bool _disableAutoSkinSwitching = false;
        private string _skin = "Default";
        private string _settingAboveSkin = "Default";
        private bool _topmost = true;
        private bool _useSlimIfNotAccelerated = true;
        private bool _showUids = false;
        private bool _onlyOneMonitor = false;
        private Position _mainMonitorPosition = Position.Left;
        private Position _secondMonitorPosition = Position.Right;
        /// <summary>
        /// Language starts as null rather than empty, so code that reads Language must handle null
        /// until a value is set or loaded.
        /// </summary>
        private string _language = null;
        private int _maxServicesAmount = 4;
        private int _freezeDuration = 3;
        private bool _needToFreezeServicesPage = true;
        private bool _wideFormatMonitor = false;
        private bool _fullScreenMode = false; 
        private bool _enableShiftScreenContent = false;
        private int _shiftScreenContentSize = 8;
        private int _shiftScreenContentInterval = 30;
        /// <summary>
        /// The table starts with two Location entries: the second monitor on the right with the
        /// main monitor on the left, and the mirror of that. It is reachable only through the
        /// get-only TransitionTable property and is never persisted.
        /// </summary>
        private List<Location> _transitionTable = new List<Location>() { new Location(secondMonitor: Position.Right, mainMonitor: Position.Left), new Location(secondMonitor: Position.Left, mainMonitor: Position.Right) };
        /// <summary>
        /// Both light-theme bounds are counts of minutes that start at 0, which the TimeSpan
        /// wrappers read as 00:00:00.
        /// </summary>
        private int _lightThemeFrom;
        private int _lightThemeTo;
        private bool _setDispalyResulitionAfrterStart = false;
        private bool _enableHangMonitoring = true;
        private int _hangMonitoringIntervalCheck = 2;
        private const int _hangMonitoringIntervalCheckMin = 2;
        private int _hangMonitoringIntervalWaitDefalutPage = 15;
        /// <summary>
        /// This is the upper cap for HangMonitoringIntervalWaitDefalutPage. A larger value is
        /// ignored by the setter rather than clamped.
        /// </summary>
        private const int _hangMonitoringIntervalWaitDefalutPageMax = 360;
        private int _hangMonitoringIntervalUiThreadWait = 20;
        /// <summary>
        /// This is the upper cap for HangMonitoringIntervalUiThreadWait, and it is enforced the
        /// same way: a larger value leaves the old one in place.
        /// </summary>
        private const int _hangMonitoringIntervalUiThreadWaitMax = 120;
        private bool _resetAreYouHereTimerOnClick = true;

        /// <summary>
        /// This is the default target resolution, 1280x1024 with no bit depth. The
        /// MainDisplayResolution getter also recreates this value whenever the field is null.
        /// </summary>
        private DisplayResolution _mainDisplayResolution = new DisplayResolution(width: 1280u, height: 1024u);

        /// <summary>
        /// These are the bounds the ShiftScreenContentSize setter clamps into, after it rounds odd
        /// input down to an even number.
        /// </summary>
        private const int _shiftScreenContentSizeMax = 20;
        private const int _shiftScreenContentSizeMin = 2;
        private ClickHandlerType _keyboardClickHandlerType = ClickHandlerType.Preview;

        private bool _autoUiScale = true;
        /// <summary>
        /// UiScale's setter clamps to these public bounds, so any int assigned to it ends up
        /// between 50 and 150.
        /// </summary>
        public const int UiScaleMin = 50;
        public const int UiScaleDefault = 100;
        public const int UiScaleMax = 150;
        private int _uiScale = UiScaleDefault;
        #endregion

        #region public properties
        public bool AdvertisementPlayerEnabled
        {
            get { return _advertisementPlayerEnabled; }
            set
            {
                if (_advertisementPlayerEnabled != value)
                {
                    _advertisementPlayerEnabled = value;
                    NotifyPropertyChanged("AdvertisementPlayerEnabled");
                }
            }
        }
        public string AdvertisementPlayerMonitor
        {
            get { return _advertisementPlayerMonitor; }
            set
            {
                if (_advertisementPlayerMonitor != value)
                {
                    _advertisementPlayerMonitor = value;
                    NotifyPropertyChanged("AdvertisementPlayerMonitor");
                }
            }
        }

        public bool WideFormatMonitor
        {
            get { return _wideFormatMonitor; }
            set
            {
                if (_wideFormatMonitor != value)
                {
                    _wideFormatMonitor = value;

                    // Enabling wide format forces FullScreenMode off through its own setter, so a
                    // FullScreenMode notification fires before WideFormatMonitor's. Turning wide
                    // format off leaves FullScreenMode as it is.
                    if (_wideFormatMonitor) { FullScreenMode = false; } 

                    NotifyPropertyChanged("WideFormatMonitor");
                }
            }
        }

        public bool FullScreenMode
        {
            get { return _fullScreenMode; }
            set
            {
                if (_fullScreenMode != value)
                {
                    _fullScreenMode = value;
                    NotifyPropertyChanged("FullScreenMode");
                }
            }
        }

        /// <summary>
        /// XmlSerializer writes get-only List properties and adds items to them when loading.
        /// Without XmlIgnore, a load would append the saved entries to the two defaults.
        /// </summary>
        [XmlIgnore]
        public List<Location> TransitionTable
        {
            get { return _transitionTable; }
        }

        public bool OnlyOneMonitor
        {
            get { return _onlyOneMonitor; }
            set
            {
                if (_onlyOneMonitor != value)
                {
                    _onlyOneMonitor = value;
                    NotifyPropertyChanged("OnlyOneMonitor");
                }
            }
        }
        public string DispatcherMonitor
        {
            get { return _dispatcherMonitor; }
            set
            {
                if (_dispatcherMonitor != value)
                {
                    _dispatcherMonitor = value;
                    NotifyPropertyChanged("DispatcherMonitor");
                }
            }
        }
        public bool ShowMousePointer
        {
            get { return _showMousePointer; }
            set
            {
                if (_showMousePointer != value)
                {
                    _showMousePointer = value;
                    NotifyPropertyChanged("ShowMousePointer");
                }
            }
        }

        public Position MainMonitorPosition
        {
            get { return _mainMonitorPosition; }
            set
            {
                // Unlike most setters here, this one stores the value and notifies even when it is
                // unchanged, and so does SecondMonitorPosition's.
                _mainMonitorPosition = value;
                NotifyPropertyChanged("MainMonitorPosition");
            }
        }
        [XmlIgnore]
        public bool MainMonitorPositionPositionSpecified
        {
            get { return OnlyOneMonitor; }
        }

        public Position SecondMonitorPosition
        {
            get { return _secondMonitorPosition; }
            set
            {
                _secondMonitorPosition = value;
                NotifyPropertyChanged("SecondMonitorPosition");
            }
        }
        /// <summary>
        /// XmlSerializer treats a Boolean property named after another property plus "Specified" as
        /// that property's switch. SecondMonitorPosition is therefore written only when
        /// OnlyOneMonitor and AdvertisementPlayerEnabled are both true.
        /// </summary>
        [XmlIgnore]
        public bool SecondMonitorPositionSpecified
        {
            get { return OnlyOneMonitor && AdvertisementPlayerEnabled; }
        }

        public bool UseSlimIfNotAccelerated
        {
            get { return _useSlimIfNotAccelerated; }
            set
            {
                if (_useSlimIfNotAccelerated != value)
                {
                    _useSlimIfNotAccelerated = value;
                    NotifyPropertyChanged("UseSlimIfNotAccelerated");
                }
            }
        }

        public string Skin
        {
            get { return _skin; }
            set
            {
                if (_skin != value)
                {
                    _skin = value;
                    NotifyPropertyChanged("Skin");
                }
            }
        }

        public string SettingAboveSkin
        {
            get { return _settingAboveSkin; }
            set
            {
                if (_settingAboveSkin != value)
                {
                    _settingAboveSkin = value;
                    NotifyPropertyChanged("SettingAboveSkin");
                }
            }
        }

        public int LightThemeFrom
        {
            get { return _lightThemeFrom; }
            set
            {
                if (_lightThemeFrom != value)
                {
                    _lightThemeFrom = value;
                    NotifyPropertyChanged("LightThemeFrom");
                }
            }
        }

        /// <summary>
        /// This is a TimeSpan view over the stored minute count. It is kept out of the XML so that
        /// only the int LightThemeFrom is persisted.
        /// </summary>
        [XmlIgnore]
        public TimeSpan LightThemeFromTime
        {
            get { return TimeSpan.FromMinutes(LightThemeFrom); }
            // The cast truncates partial minutes, so 07:30:45 gives TotalMinutes 450.75, which is
            // stored as 450 and read back as 07:30:00.
            set { LightThemeFrom = (int)value.TotalMinutes; }
        }

        public int LightThemeTo
        {
            get { return _lightThemeTo; }
            set
            {
                if (_lightThemeTo != value)
                {
                    _lightThemeTo = value;
                    NotifyPropertyChanged("LightThemeTo");
                }
            }
        }

        [XmlIgnore]
        public TimeSpan LightThemeToTime
        {
            get { return TimeSpan.FromMinutes(LightThemeTo); }
            // This converts the same way as LightThemeFromTime, so seconds are dropped here too.
            set { LightThemeTo = (int)value.TotalMinutes; }
        }

        public bool DisableAutoSkinSwitching
        {
            get { return _disableAutoSkinSwitching; }
            set
            {
                if (_disableAutoSkinSwitching != value)
                {
                    _disableAutoSkinSwitching = value;
                    NotifyPropertyChanged("DisableAutoSkinSwitching");
                }
            }
        }

        public bool Topmost
        {
            get { return _topmost; }
            set
            {
                if (_topmost != value)
                {
                    _topmost = value;
                    NotifyPropertyChanged("Topmost");
                }
            }
        }
        
        public bool ShowUIDs
        {
            get { return _showUids; }
            set
            {
                if (_showUids != value)
                {
                    _showUids = value;
                    NotifyPropertyChanged("ShowUIDs");
                }
            }
        }

        public string Language
        {
            get { return _language; }
            set
            {
                if (_language != value)
                {
                    _language = value;
                    NotifyPropertyChanged("Language");
                }
            }
        }

        /// <summary>
        /// Кол-во сервисов на странице
        /// </summary>
        public int MaxServicesAmount
        {
            get { return _maxServicesAmount; }
            set
            {
                if (_maxServicesAmount != value)
                {
                    _maxServicesAmount = value;
                    NotifyPropertyChanged("MaxServicesAmount");
                }
            }
        }

        /// <summary>
        /// Длительна задержка при прокрутке превью сервисов.
        /// </summary>
        public int FreezeDuration
        {
            get { return _freezeDuration; }
            set
            {
                if (_freezeDuration != value)
                {
                    _freezeDuration = value;
                    NotifyPropertyChanged("FreezeDuration");
                }
            }
        }

        /// <summary>
        /// Нужна ли задержка при перемотки превью сервисов.
        /// </summary>
        public bool NeedToFreezeServicesPage
        {
            get { return _needToFreezeServicesPage; }
            set
            {
                if (_needToFreezeServicesPage != value)
                {
                    _needToFreezeServicesPage = value;
                    NotifyPropertyChanged("NeedToFreezeServicesPage");
                }
            }
        }

        /// <summary>
        /// Включить сдвиг элементов экрана от угоревых зон. 
        /// Время смещения - 1 секунду.
        /// </summary>
        public bool EnableShiftScreenContent
        {
            get { return _enableShiftScreenContent; }
            set
            {
                if (_enableShiftScreenContent != value)
                {
                    _enableShiftScreenContent = value;
                    NotifyPropertyChanged("EnableShiftScreenContent");
                }
            }
        }

        /// <summary>
        /// Размер смещения одного шага. 
        /// Всего Три шага - 1, в обе стороны.  
        /// Если параметр четный, то шагов всего-один.  
        /// </summary>
        public int ShiftScreenContentSize
        {
            get { return _shiftScreenContentSize; }
            set
            {
                if (_shiftScreenContentSize != value)
                {
                    // Odd values are rounded down to even before clamping. For example, 9 becomes
                    // 8, 25 becomes 24 and is then capped at 20, and 1 becomes 0 and is then
                    // raised to 2.
                    value = (value % 2) == 0 ? value : value - 1;
                    _shiftScreenContentSize = value > _shiftScreenContentSizeMax ? _shiftScreenContentSizeMax : value < _shiftScreenContentSizeMin ? _shiftScreenContentSizeMin : value;
                    NotifyPropertyChanged("ShiftScreenContentSize");
                }
            }
        }

        /// <summary>
        /// Если сдвигать контент не удается по олибке, то 
        /// необходимо указать интервал, через который произойдет повторная попытка смещения контента.
        /// </summary>
        public int ShiftScreenContentInterval
        {
            get { return _shiftScreenContentInterval; }
            set
            {
                if (_shiftScreenContentInterval != value)
                {
                    _shiftScreenContentInterval = value;
                    NotifyPropertyChanged("ShiftScreenContentInterval");
                }
            }
        }

        /// <summary>
        /// Включает мониторинг главного окна.
        /// </summary>
        public bool EnableHangMonitoring
        {
            get { return _enableHangMonitoring; }
            set
            {
                if (_enableHangMonitoring != value)
                {
                    _enableHangMonitoring = value;
                    NotifyPropertyChanged("EnableHangMonitoring");
                }
            }
        }

        /// <summary>
        /// Интервал, с которым проверяется главное окно.
        /// </summary>
        public int HangMonitoringIntervalCheck
        {
            get
            {
                return _hangMonitoringIntervalCheck;
            }
            set
            {
                if (_hangMonitoringIntervalCheck != value)
                {
                    _hangMonitoringIntervalCheck = value;
                    NotifyPropertyChanged("HangMonitoringIntervalCheck");
                }
            }
        }

        /// <summary>
        /// Интервал ожидания перехода на DefaultPage.
        /// </summary>
        public int HangMonitoringIntervalWaitDefalutPage
        {
            get { return _hangMonitoringIntervalWaitDefalutPage; }
            set
            {
                // A value above 360 is silently dropped and the old value stays. There is no lower
                // bound, so zero and negative values are accepted.
                if (value <= _hangMonitoringIntervalWaitDefalutPageMax && _hangMonitoringIntervalWaitDefalutPage != value)
                {
                    _hangMonitoringIntervalWaitDefalutPage = value;
                    NotifyPropertyChanged("HangMonitoringIntervalWaitDefalutPage");
                }
            }
        }

        /// <summary>
        /// Таймут для UI потока в мс.
        /// healthServiceWaitMsForUiThread
        /// </summary>
        public int HangMonitoringIntervalUiThreadWait
        {
            get { return _hangMonitoringIntervalUiThreadWait; }
            set
            {
                // This uses the same rule with a cap of 120: a larger value is ignored and smaller
                // ones, including zero or negative, are stored.
                if (value <= _hangMonitoringIntervalUiThreadWaitMax && _hangMonitoringIntervalUiThreadWait != value)
                {
                    _hangMonitoringIntervalUiThreadWait = value;
                    NotifyPropertyChanged("HangMonitoringIntervalUiThreadWait");
                }
            }
        }

        /// <summary>
        /// При запуске приложения попытаться 
        /// выставить разрешение экрана. 
        /// </summary>
        public bool SetDispalyResulitionAfrterStart
        {
            get { return _setDispalyResulitionAfrterStart; }
            set
            {
                if (_setDispalyResulitionAfrterStart != value)
                {
                    _setDispalyResulitionAfrterStart = value;
                    NotifyPropertyChanged("SetDispalyResulitionAfrterStart");
                }
            }
        }

        /// <summary>
        /// Тип обработчика клика для HandleClick.
        /// </summary>
        public ClickHandlerType KeyboardClickHandlerType
        {
            get { return _keyboardClickHandlerType; }
            set
            {
                if (_keyboardClickHandlerType != value)
                {
                    _keyboardClickHandlerType = value;
                    NotifyPropertyChanged("KeyboardClickHandlerType");
                }
            }
        }

        /// <summary>
        /// Ширина основного монитора, в котором должно работать приложение.
        /// </summary>
        [XmlIgnore]
        public uint MainDisplayResolutionWidth
        {
            get
            {
                return MainDisplayResolution.Width;
            }
            set
            {
                // This goes through the MainDisplayResolution getter, which never returns null, so
                // the width can be read or set even after the object was set to null.
                if (MainDisplayResolution.Width != value)
                {
                    // The shared DisplayResolution object is changed in place. Notifying both
                    // names lets bindings to the width and to the whole resolution refresh,
                    // because that object does not raise events itself.
                    MainDisplayResolution.Width = value;
                    NotifyPropertyChanged("MainDisplayResolutionWidth");
                    NotifyPropertyChanged("MainDisplayResolution");
                }
            }
        }

        /// <summary>
        /// Высота основного монитора, в котором должно работать приложение.
        /// </summary>
        [XmlIgnore]
        public uint MainDisplayResolutionHeight
        {
            get
            {
                return MainDisplayResolution.Height;
            }
            set
            {
                if (MainDisplayResolution.Height != value)
                {
                    MainDisplayResolution.Height = value;
                    NotifyPropertyChanged("MainDisplayResolutionHeight");
                    NotifyPropertyChanged("MainDisplayResolution");
                }
            }
        }
        /// <summary>
        /// BitsPerPel основного монитора, в котором должно работать приложение. Или 0, 
        /// тогда этот параметр будет отсутствовать.
        /// </summary>
        [XmlIgnore]
        public uint MainDisplayResolutionBitsPerPel
        {
            // A missing bit depth is reported as 0, so callers never see null.
            get { return MainDisplayResolution.BitsPerPel ?? 0; }
            set
            {
                if (!MainDisplayResolution.BitsPerPel.Equals(value))
                {
                    // Assigning 0 stores null, so ToString and the XML leave out the bit depth.
                    // Assigning 32 stores 32 and ToString gives "1280x1024 32 bit".
                    MainDisplayResolution.BitsPerPel = value == 0 ? null : new uint?(value);
                    NotifyPropertyChanged("MainDisplayResolutionBitsPerPel");
                    NotifyPropertyChanged("MainDisplayResolution");
                }
            }
        }

        /// <summary>
        /// Размер основного монитора, в котором должно работать приложение.
        /// </summary>
        public DisplayResolution MainDisplayResolution
        {
            get
            {
                // If the field was set to null or loaded as null, a fresh 1280x1024 object is
                // created and cached on the first read.
                return _mainDisplayResolution ??
                    (_mainDisplayResolution = new DisplayResolution(1280u, 1024u));
            }
            set
            {
                // DisplayResolution overrides Equals but not the != operator, so this compares
                // references. Assigning a new instance with the same size still notifies.
                if (_mainDisplayResolution != value)
                {
                    _mainDisplayResolution = value;
                    NotifyPropertyChanged("MainDisplayResolution");
                }
            }
        }

        /// <summary>
        /// Условно доступные расрешения основного мониорта для приложения.
        /// </summary>
        [XmlIgnore]
        public List<DisplayResolution> DisplayResolutionsList
        {
            // A new list is built on every read, so changes a caller makes to the returned list
            // are not kept.
            get
            {
                return new List<DisplayResolution>()
                {
                    new DisplayResolution(width: 1280u, height: 1024u),
                    new DisplayResolution(width: 1280u, height: 2048u),
                    new DisplayResolution(width: 1920u, height: 1080u)
                };

            }
        }


        /// <summary>
        /// Активация автоопределения размера UI.
        /// </summary>
        public bool AutoUiScale
        {
            get { return _autoUiScale; }
            set
            {
                if (_autoUiScale != value)
                {
                    _autoUiScale = value;
                    NotifyPropertyChanged("AutoUiScale");
                }
            }
        }
        public int UiScale
        {
            get { return _uiScale; }
            set
            {
                // The value is clamped before the change check. For example, 200 is stored as 150
                // and 10 is stored as 50, and assigning 200 while the value is already 150 raises
                // no event.
                value = Math.Clamp(value, UiScaleMin, UiScaleMax);
                if (_uiScale != value)
                {
                    _uiScale = value;
                    NotifyPropertyChanged("UiScale");
                }
            }
        }

        public bool ResetAreYouHereTimerOnClick
        {
            get { return _resetAreYouHereTimerOnClick; }
            set
            {
                if (_resetAreYouHereTimerOnClick != value)
                {
                    _resetAreYouHereTimerOnClick = value;
                    NotifyPropertyChanged("ResetAreYouHereTimerOnClick");
                }
            }
        }

        #endregion.

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Every setter in this class calls this helper with its own property name, and the Width,
        /// Height and BitsPerPel setters also pass "MainDisplayResolution".
        /// </summary>
        private void NotifyPropertyChanged(string nameValue)
        {
            // Copying the delegate first means a subscriber that unsubscribes between the null
            // check and the call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(nameValue));
        }
    }

    /// <summary>
    /// DisplayResolution is a plain mutable width, height and optional bit-depth value. UISettings
    /// keeps it in MainDisplayResolution and edits it through the three XmlIgnore wrapper
    /// properties.
    /// </summary>
    [Serializable]
    public class DisplayResolution
    {
        /// <summary>
        /// XmlSerializer needs this parameterless constructor to create the object before it fills
        /// Width, Height and BitsPerPel from XML.
        /// </summary>
        public DisplayResolution()
        {
        }
        public DisplayResolution(uint width, uint height, uint? bitsPerPel = null)
        {
            Width = width;
            Height = height;
            BitsPerPel = bitsPerPel;
        }

        public uint Width { get; set; }
        public uint Height { get; set; }
        public uint? BitsPerPel { get; set; }

        public override string ToString()
        {
            // The result looks like "1920x1080", or "1920x1080 32 bit" when a bit depth is set.
            return $"{Width}x{Height}{(BitsPerPel.HasValue ? $" {BitsPerPel} bit" : string.Empty)}";
        }

        public override bool Equals(object obj)
        {
            var resolution = obj as DisplayResolution;
            // Two objects are treated as equal when their width, height and bit depth match, and
            // anything that is not a DisplayResolution, including null, is not equal.
            return resolution != null && Width == resolution.Width && Height == resolution.Height && BitsPerPel == resolution.BitsPerPel;
        }

        public override int GetHashCode()
        {
            // The hash is the plain sum of the parts, with a missing bit depth counted as 0. For
            // example, 1280x1024 gives 2304, and adding 32 bits gives 2336.
            return (int)(Width + Height + (BitsPerPel ?? 0));
        }
    }
}
