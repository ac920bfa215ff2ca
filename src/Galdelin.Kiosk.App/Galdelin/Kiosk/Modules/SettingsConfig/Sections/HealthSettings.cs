/*
 * Configures the kiosk's self-monitoring: a circuit reboot monitor, a thread pool monitor, a slow
 * heartbeat check, a frontend watchdog and a window creation timeout. Each has an on/off flag and
 * a RestartType choice. For three numeric limits, the setters clamp the incoming value with
 * Math.Clamp before comparing and storing it. Their getters map a zero field to the default and
 * clamp again, so readers always get a value inside the range. Every other value is stored as
 * given. Each change raises PropertyChanged through NotifyPropertyChanged using nameof, so names
 * follow renames.
 */
using System;
using System.ComponentModel;
using Galdelin.Kiosk.Interfaces.BarcodeReader.Enums;

namespace Galdelin.Kiosk.Modules.SettingsConfig.Sections
{
    public class HealthSettings : INotifyPropertyChanged
    {
        #region circuit
        /// <summary>
        /// Monitoring defaults to on. This flag, EnableThreadPoolMonitor,
        /// EnableRebootOnHeartbeatSlow and EnableFrontendWatchdog all start true.
        /// </summary>
        private bool _enableCircuitRebootMonitor = true;

        public bool EnableCircuitRebootMonitor
        {
            get => _enableCircuitRebootMonitor;
            set
            {
                if (_enableCircuitRebootMonitor != value)
                {
                    _enableCircuitRebootMonitor = value;
                    NotifyPropertyChanged(nameof(EnableCircuitRebootMonitor));
                }
            }
        }

        /// <summary>
        /// Default 1, and _circuitRebootMonitorTimeout defaults to 5. Unlike the clamped limits
        /// further down, these setters accept any int, including 0 or negatives.
        /// </summary>
        private int _circuitRebootMonitorFrequency = 1;

        public int CircuitRebootMonitorFrequency
        {
            get => _circuitRebootMonitorFrequency;
            set
            {
                if (_circuitRebootMonitorFrequency != value)
                {
                    _circuitRebootMonitorFrequency = value;
                    NotifyPropertyChanged(nameof(CircuitRebootMonitorFrequency));
                }
            }
        }

        private int _circuitRebootMonitorTimeout = 5;

        public int CircuitRebootMonitorTimeout
        {
            get => _circuitRebootMonitorTimeout;
            set
            {
                if (_circuitRebootMonitorTimeout != value)
                {
                    _circuitRebootMonitorTimeout = value;
                    NotifyPropertyChanged(nameof(CircuitRebootMonitorTimeout));
                }
            }
        }

        /// <summary>
        /// Starts at RestartType.Kiosk, as does _windowCreationRestartType. The other three
        /// RestartType fields have no initializer and start at the enum's 0 value.
        /// </summary>
        private RestartType _circuitMonitorRestartType = RestartType.Kiosk;

        public RestartType CircuitMonitorRestartType
        {
            get => _circuitMonitorRestartType;
            set
            {
                if (_circuitMonitorRestartType != value)
                {
                    _circuitMonitorRestartType = value;
                    NotifyPropertyChanged(nameof(CircuitMonitorRestartType));
                }
            }
        }

        #endregion circuit

        #region thread pool

        private bool _enableThreadPoolMonitor = true;


        public bool EnableThreadPoolMonitor
        {
            get => _enableThreadPoolMonitor;
            set
            {
                if (_enableThreadPoolMonitor != value)
                {
                    _enableThreadPoolMonitor = value;
                    NotifyPropertyChanged(nameof(EnableThreadPoolMonitor));
                }
            }
        }

        /// <summary>
        /// Default 2, stored as given with no range.
        /// </summary>
        private int _threadPoolMonitorFrequency = 2;

        public int ThreadPoolMonitorFrequency
        {
            get => _threadPoolMonitorFrequency;
            set
            {
                if (_threadPoolMonitorFrequency != value)
                {
                    _threadPoolMonitorFrequency = value;
                    NotifyPropertyChanged(nameof(ThreadPoolMonitorFrequency));
                }
            }
        }

        /// <summary>
        /// Default, lower bound and upper bound for MinThreadPoolMonitorAvailabilityPercent. The
        /// field starts at the default of 3.
        /// </summary>
        private const int DefaultThreadPoolMonitorAvailabilityPercent = 3;
        private int _minThreadPoolMonitorAvailabilityPercent = DefaultThreadPoolMonitorAvailabilityPercent;
        private const int MinAllowedPercent = 1;
        private const int MaxAllowedPercent = 50;

        public int MinThreadPoolMonitorAvailabilityPercent
        {
            // A 0 in the field reads as the default 3, and any other value is clamped into 1..50
            // on read. The getter therefore returns an in-range value even if the field was
            // written some way other than through the setter.
            get => _minThreadPoolMonitorAvailabilityPercent == 0
                ? DefaultThreadPoolMonitorAvailabilityPercent
                : Math.Clamp(_minThreadPoolMonitorAvailabilityPercent, MinAllowedPercent, MaxAllowedPercent);
            set
            {
                // The value is clamped before the comparison: setting 0 stores 1, not the default
                // 3, and setting 80 stores 50. If 50 is already stored, setting 80 raises no event
                // because the clamped value is unchanged.
                int clamped = Math.Clamp(value, MinAllowedPercent, MaxAllowedPercent);
                if (_minThreadPoolMonitorAvailabilityPercent != clamped)
                {
                    _minThreadPoolMonitorAvailabilityPercent = clamped;
                    NotifyPropertyChanged(nameof(MinThreadPoolMonitorAvailabilityPercent));
                }
            }
        }

        private RestartType _threadPoolMonitorRestartType;

        public RestartType ThreadPoolMonitorRestartType
        {
            get => _threadPoolMonitorRestartType;
            set
            {
                if (_threadPoolMonitorRestartType != value)
                {
                    _threadPoolMonitorRestartType = value;
                    NotifyPropertyChanged(nameof(ThreadPoolMonitorRestartType));
                }
            }
        }
        #endregion thread pool

        #region heartbeat_reboot

        private bool _enableRebootOnHeartbeatSlow = true;

        public bool EnableRebootOnHeartbeatSlow
        {
            get => _enableRebootOnHeartbeatSlow;
            set
            {
                if (value != _enableRebootOnHeartbeatSlow)
                {
                    _enableRebootOnHeartbeatSlow = value;
                    NotifyPropertyChanged(nameof(EnableRebootOnHeartbeatSlow));
                }
            }
        }

        /// <summary>
        /// The heartbeat threshold runs from 1 to 70 with a default of 10. It follows the same
        /// pattern as the thread pool percent: clamp on set, default on a zero field.
        /// </summary>
        private const int DefaultHeartbeatSlowThresholdPercentage = 10;
        private const int MinHeartbeatSlowThresholdPercentage = 1;
        private const int MaxHeartbeatSlowThresholdPercentage = 70;
        private int _heartbeatSlowThresholdPercentage = DefaultHeartbeatSlowThresholdPercentage;

        public int HeartbeatSlowThresholdPercentage
        {
            get => _heartbeatSlowThresholdPercentage == 0
                ? DefaultHeartbeatSlowThresholdPercentage
                : Math.Clamp(_heartbeatSlowThresholdPercentage, MinHeartbeatSlowThresholdPercentage, MaxHeartbeatSlowThresholdPercentage);
            set
            {
                // For example, 100 is stored as 70 and -5 as 1. A later read returns that stored
                // bound, never the default 10.
                int clamped = Math.Clamp(value, MinHeartbeatSlowThresholdPercentage, MaxHeartbeatSlowThresholdPercentage);
                if (_heartbeatSlowThresholdPercentage != clamped)
                {
                    _heartbeatSlowThresholdPercentage = clamped;
                    NotifyPropertyChanged(nameof(HeartbeatSlowThresholdPercentage));
                }
            }
        }

        private RestartType _heartbeatSlowRestartType;

        public RestartType HeartbeatSlowRestartType
        {
            get => _heartbeatSlowRestartType;
            set
            {
                if (_heartbeatSlowRestartType != value)
                {
                    _heartbeatSlowRestartType = value;
                    NotifyPropertyChanged(nameof(HeartbeatSlowRestartType));
                }
            }
        }

        #endregion heartbeat_reboot

        #region watchdog_freeze
        private bool _enableFrontendWatchdog = true; 

        public bool EnableFrontendWatchdog
        {
            get => _enableFrontendWatchdog;
            set
            {
                if (value != _enableFrontendWatchdog)
                {
                    _enableFrontendWatchdog = value;
                    NotifyPropertyChanged(nameof(EnableFrontendWatchdog));
                }
            }
        }

        private RestartType _frontendWatchdogFreezeRestartType;

        public RestartType FrontendWatchdogFreezeRestartType
        {
            get => _frontendWatchdogFreezeRestartType;
            set
            {
                if (_frontendWatchdogFreezeRestartType != value)
                {
                    _frontendWatchdogFreezeRestartType = value;
                    NotifyPropertyChanged(nameof(FrontendWatchdogFreezeRestartType));
                }
            }
        }

        /// <summary>
        /// Starts false. The Freze spelling is part of the property name and of the nameof string
        /// sent to bindings.
        /// </summary>
        private bool _tryReloadPageOnFrontendFrezeDetected;

        public bool TryReloadPageOnFrontendFrezeDetected
        {
            get => _tryReloadPageOnFrontendFrezeDetected;
            set
            {
                if (_tryReloadPageOnFrontendFrezeDetected != value)
                {
                    _tryReloadPageOnFrontendFrezeDetected = value;
                    NotifyPropertyChanged(nameof(TryReloadPageOnFrontendFrezeDetected));
                }
            }
        }
        #endregion watchdog_freeze

        #region window_creation_freeze

        /// <summary>
        /// Default 5, clamped to 1..20 on set and again on read.
        /// </summary>
        private const int DefaultWindowCreationTimeoutMinutes = 5;
        private const int MinWindowCreationTimeoutMinutes = 1;
        private const int MaxWindowCreationTimeoutMinutes = 20;
        private int _windowCreationTimeoutMinutes = DefaultWindowCreationTimeoutMinutes;

        public int WindowCreationTimeoutMinutes
        {
            get => _windowCreationTimeoutMinutes == 0
                ? DefaultWindowCreationTimeoutMinutes
                : Math.Clamp(_windowCreationTimeoutMinutes, MinWindowCreationTimeoutMinutes, MaxWindowCreationTimeoutMinutes);
            set
            {
                // Setting 0 stores 1 and setting 45 stores 20. The default 5 is returned only when
                // the field itself holds 0.
                int clamped = Math.Clamp(value, MinWindowCreationTimeoutMinutes, MaxWindowCreationTimeoutMinutes);
                if (_windowCreationTimeoutMinutes != clamped)
                {
                    _windowCreationTimeoutMinutes = clamped;
                    NotifyPropertyChanged(nameof(WindowCreationTimeoutMinutes));
                }
            }
        }

        private RestartType _windowCreationRestartType = RestartType.Kiosk;

        public RestartType WindowCreationRestartType
        {
            get => _windowCreationRestartType;
            set
            {
                if (_windowCreationRestartType != value)
                {
                    _windowCreationRestartType = value;
                    NotifyPropertyChanged(nameof(WindowCreationRestartType));
                }
            }
        }
        #endregion window_creation_freeze

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void NotifyPropertyChanged(string propertyName)
        {
            // Copying the delegate into a local means the null check and the call use the same
            // instance, even if a subscriber is removed on another thread in between.
            PropertyChangedEventHandler handler = PropertyChanged;
            handler?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
