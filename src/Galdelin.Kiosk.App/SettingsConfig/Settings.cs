/*
 * Holds one mutable set of kiosk settings: scalar options with defaults, plus one sub-object per
 * settings area, each created when a Settings instance is built, so none starts out null. Every
 * setter except DbCachePages, Version and LastDbVacuum first compares the new value with the
 * stored one. It stores the value and calls NotifyPropertyChanged only when they differ, which
 * raises PropertyChanged for bound views. CurrentVersion is static and shared by all instances,
 * while Version belongs to each instance and starts at zero.
 */
using System;
using System.ComponentModel;

namespace SettingsConfig
{
    /// <summary>
    /// Core application settings container.
    /// Implements INotifyPropertyChanged for binding.
    /// </summary>
    [Serializable]
    public class Settings : INotifyPropertyChanged
    {
        // Backing fields for INotifyPropertyChanged properties
        private int _notSendPaymentsLimit = 5;
        /// <summary>
        /// Starts as false, like _syncTimeOnEncashment below, because neither field has an
        /// initializer.
        /// </summary>
        private bool _allowOfflinePayments;
        private bool _syncTimeOnEncashment;
        /// <summary>
        /// Each Settings instance gets its own two-entry array. Changing its elements in place
        /// raises no PropertyChanged, because only the AutorunItems setter notifies.
        /// </summary>
        private string[] _autorunItems = new string[] { "EloDkMon.exe", "EloPCap_Driver.exe" };

        // Sub-objects
        private Sections.NetworkSettings _networkSettings = new Sections.NetworkSettings();
        /// <summary>
        /// Every section gets a fresh default instance per Settings object, so reading a section
        /// never returns null unless a setter has assigned null.
        /// </summary>
        private Sections.PrintersSettings _printersSettings = new Sections.PrintersSettings();
        private Sections.UISettings _uiSettings = new Sections.UISettings();
        private Sections.ValidatorSettings _validatorSettings = new Sections.ValidatorSettings();
        private Sections.SystemEventSettings _systemTaskSettings = new Sections.SystemEventSettings();
        private Sections.ImageCacheSettings _imageCacheSettings = new Sections.ImageCacheSettings();
        private Sections.LoggerSettings _loggerSettings = new Sections.LoggerSettings();
        private Sections.DeviceSettings _deviceSettings = new Sections.DeviceSettings();
        private Galdelin.Kiosk.Modules.SettingsConfig.Sections.PaymentsSettings _paymentsSettings = new Galdelin.Kiosk.Modules.SettingsConfig.Sections.PaymentsSettings();
        private Galdelin.Kiosk.Modules.SettingsConfig.Sections.StatisticsSettings _statisticsSettings = new Galdelin.Kiosk.Modules.SettingsConfig.Sections.StatisticsSettings();
        private Galdelin.Kiosk.Modules.SettingsConfig.Sections.BarcodeReaderSettings _barcodeReaderSettings = new Galdelin.Kiosk.Modules.SettingsConfig.Sections.BarcodeReaderSettings();
        private Galdelin.Kiosk.Modules.SettingsConfig.Sections.ServiceMenuSettings _serviceMenuSettings = new Galdelin.Kiosk.Modules.SettingsConfig.Sections.ServiceMenuSettings();
        private Galdelin.Kiosk.Modules.SettingsConfig.Sections.HealthSettings _healthSettings = new Galdelin.Kiosk.Modules.SettingsConfig.Sections.HealthSettings();
        private Galdelin.Kiosk.Modules.SettingsConfig.Sections.StartupScriptsSettings _startupScriptsSettings = new Galdelin.Kiosk.Modules.SettingsConfig.Sections.StartupScriptsSettings();
        private Galdelin.Kiosk.Modules.SettingsConfig.Sections.CashDeskSettings _cashDeskSettings = new Galdelin.Kiosk.Modules.SettingsConfig.Sections.CashDeskSettings();

        // Non-binding backing field
        private int _dbCachePages = 5000;
        /// <summary>
        /// Static, so every Settings instance sees the same value, and setting CurrentVersion
        /// changes it for all of them. The instance Version property is separate and has no
        /// default, so it reads 0 until it is assigned.
        /// </summary>
        private static int _currentVersion = 39;

        /// <summary>
        /// Has no body of its own. All defaults come from the field initializers, which run before
        /// it.
        /// </summary>
        public Settings() { }

        /// <summary>
        /// Auto-property with no change notification. Comparing it with the static CurrentVersion
        /// is left to callers.
        /// </summary>
        public int Version { get; set; }

        public static int CurrentVersion
        {
            get => _currentVersion;
            set => _currentVersion = value;
        }

        /// <summary>
        /// Auto-property with no notification. It stays at DateTime.MinValue until assigned.
        /// </summary>
        public DateTime LastDbVacuum { get; set; }

        public int NotSendPaymentsLimit
        {
            get => _notSendPaymentsLimit;
            set
            {
                // Assigning the current value is a no-op with no event. For example, setting 5 on
                // a fresh instance, whose default is 5, raises nothing.
                if (_notSendPaymentsLimit == value) return;
                _notSendPaymentsLimit = value;
                NotifyPropertyChanged(nameof(NotSendPaymentsLimit));
            }
        }

        public bool AllowOfflinePayments
        {
            get => _allowOfflinePayments;
            set
            {
                if (_allowOfflinePayments == value) return;
                _allowOfflinePayments = value;
                NotifyPropertyChanged(nameof(AllowOfflinePayments));
            }
        }

        public bool SyncTimeOnEncashment
        {
            get => _syncTimeOnEncashment;
            set
            {
                if (_syncTimeOnEncashment == value) return;
                _syncTimeOnEncashment = value;
                NotifyPropertyChanged(nameof(SyncTimeOnEncashment));
            }
        }

        public int DbCachePages
        {
            get => _dbCachePages;
            // Unlike the other scalars, this setter never raises PropertyChanged, so bound views
            // do not refresh when it changes.
            set => _dbCachePages = value; // No notification
        }

        public string[] AutorunItems
        {
            get => _autorunItems;
            set
            {
                // Arrays are compared by reference. Assigning a new array with identical contents
                // still raises the event, while reassigning the same array object does not.
                if (_autorunItems == value) return;
                _autorunItems = value;
                NotifyPropertyChanged(nameof(AutorunItems));
            }
        }

        public Sections.NetworkSettings NetworkSettings
        {
            get => _networkSettings;
            set
            {
                // ReferenceEquals means a new NetworkSettings instance always raises the event,
                // even if its contents match the old one. The four setters after this one use the
                // same check.
                if (ReferenceEquals(_networkSettings, value)) return;
                _networkSettings = value;
                NotifyPropertyChanged(nameof(NetworkSettings));
            }
        }

        public Sections.PrintersSettings PrintersSettings
        {
            get => _printersSettings;
            set
            {
                if (ReferenceEquals(_printersSettings, value)) return;
                _printersSettings = value;
                NotifyPropertyChanged(nameof(PrintersSettings));
            }
        }

        public Sections.UISettings UISettings
        {
            get => _uiSettings;
            set
            {
                if (ReferenceEquals(_uiSettings, value)) return;
                _uiSettings = value;
                NotifyPropertyChanged(nameof(UISettings));
            }
        }

        public Sections.ValidatorSettings ValidatorSettings
        {
            get => _validatorSettings;
            set
            {
                if (ReferenceEquals(_validatorSettings, value)) return;
                _validatorSettings = value;
                NotifyPropertyChanged(nameof(ValidatorSettings));
            }
        }

        public Sections.SystemEventSettings SystemTaskSettings
        {
            get => _systemTaskSettings;
            set
            {
                if (ReferenceEquals(_systemTaskSettings, value)) return;
                _systemTaskSettings = value;
                NotifyPropertyChanged(nameof(SystemTaskSettings));
            }
        }

        public Sections.ImageCacheSettings ImageCacheSettings
        {
            get => _imageCacheSettings;
            set
            {
                // From here on, setters call the static object.Equals. It returns true when both
                // values are the same reference or both are null, and otherwise defers to
                // value.Equals. Whether a replacement with equal contents is skipped therefore
                // depends on the section type's own Equals.
                if (Equals(value, _imageCacheSettings)) return;
                _imageCacheSettings = value;
                NotifyPropertyChanged(nameof(ImageCacheSettings));
            }
        }

        public Sections.LoggerSettings LoggerSettings
        {
            get => _loggerSettings;
            set
            {
                // Assigning null when the field holds an instance raises the event and leaves the
                // property null. Assigning null again after that raises nothing, because two nulls
                // count as equal.
                if (Equals(value, _loggerSettings)) return;
                _loggerSettings = value;
                NotifyPropertyChanged(nameof(LoggerSettings));
            }
        }

        public Sections.DeviceSettings DeviceSettings
        {
            get => _deviceSettings;
            set
            {
                // Uses the same object.Equals rule as ImageCacheSettings. The remaining section
                // setters below follow the same pattern.
                if (Equals(value, _deviceSettings)) return;
                _deviceSettings = value;
                NotifyPropertyChanged(nameof(DeviceSettings));
            }
        }

        public Galdelin.Kiosk.Modules.SettingsConfig.Sections.PaymentsSettings PaymentsSettings
        {
            get => _paymentsSettings;
            set
            {
                // The first of the sections declared in the fully qualified namespace. Its change
                // check is the same object.Equals comparison as the sections before it.
                if (Equals(value, _paymentsSettings)) return;
                _paymentsSettings = value;
                NotifyPropertyChanged(nameof(PaymentsSettings));
            }
        }

        public Galdelin.Kiosk.Modules.SettingsConfig.Sections.StatisticsSettings StatisticsSettings
        {
            get => _statisticsSettings;
            set
            {
                if (Equals(value, _statisticsSettings)) return;
                _statisticsSettings = value;
                NotifyPropertyChanged(nameof(StatisticsSettings));
            }
        }

        public Galdelin.Kiosk.Modules.SettingsConfig.Sections.BarcodeReaderSettings BarcodeReaderSettings
        {
            get => _barcodeReaderSettings;
            set
            {
                if (Equals(value, _barcodeReaderSettings)) return;
                _barcodeReaderSettings = value;
                NotifyPropertyChanged(nameof(BarcodeReaderSettings));
            }
        }

        public Galdelin.Kiosk.Modules.SettingsConfig.Sections.ServiceMenuSettings ServiceMenuSettings
        {
            get => _serviceMenuSettings;
            set
            {
                // The replacement becomes visible to readers before subscribers hear about it.
                // Handlers therefore read the new value through the getter.
                if (Equals(value, _serviceMenuSettings)) return;
                _serviceMenuSettings = value;
                NotifyPropertyChanged(nameof(ServiceMenuSettings));
            }
        }

        public Galdelin.Kiosk.Modules.SettingsConfig.Sections.HealthSettings HealthSettings
        {
            get => _healthSettings;
            set
            {
                if (Equals(value, _healthSettings)) return;
                _healthSettings = value;
                NotifyPropertyChanged(nameof(HealthSettings));
            }
        }

        public Galdelin.Kiosk.Modules.SettingsConfig.Sections.StartupScriptsSettings StartupScriptsSettings
        {
            get => _startupScriptsSettings;
            set
            {
                if (Equals(value, _startupScriptsSettings)) return;
                _startupScriptsSettings = value;
                NotifyPropertyChanged(nameof(StartupScriptsSettings));
            }
        }

        public Galdelin.Kiosk.Modules.SettingsConfig.Sections.CashDeskSettings CashDeskSettings
        {
            get => _cashDeskSettings;
            set
            {
                // The last section setter. Like the others, it raises PropertyChanged only when
                // object.Equals reports a difference.
                if (Equals(value, _cashDeskSettings)) return;
                _cashDeskSettings = value;
                NotifyPropertyChanged(nameof(CashDeskSettings));
            }
        }

        /// <summary>
        /// Nullable because it stays unset until a subscriber attaches. NotifyPropertyChanged is
        /// the only place it is raised.
        /// </summary>
        public event PropertyChangedEventHandler? PropertyChanged;

        private void NotifyPropertyChanged(string name)
        {
            // The null-conditional call makes a change with no subscribers a silent no-op.
            // Handlers run synchronously on whatever thread called the setter, each time with a
            // fresh PropertyChangedEventArgs that carries the property name.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
