/*
 * Holds startup tuning options: whether startx is managed, whether fast disk writeback is used,
 * and four numbers for the kernel writeback interval and journald's sync interval, rate limit
 * interval and rate limit burst. The numeric setters clamp the incoming value into the public
 * Min/Max bounds before comparing and storing it. The fields therefore stay in range through the
 * setters, and the getters return them unchanged. The bounds are public constants that other code
 * can read to show or check the same limits.
 */
using System;
using System.ComponentModel;

namespace Galdelin.Kiosk.Modules.SettingsConfig.Sections
{
    public class StartupScriptsSettings : INotifyPropertyChanged
    {
        /// <summary>
        /// Both rate limit bounds start at 0, while the sync and writeback intervals have a minimum
        /// of 1.
        /// </summary>
        public const int JournaldRateLimitIntervalMinSeconds = 0;
        public const int JournaldRateLimitIntervalMaxSeconds = 3600;
        public const int JournaldRateLimitBurstMin = 0;
        public const int JournaldRateLimitBurstMax = 1_000_000;
        public const int KernelWritebackIntervalMinSeconds = 1;
        public const int KernelWritebackIntervalMaxSeconds = 30;
        public const int JournaldSyncIntervalMinSeconds = 1;
        public const int JournaldSyncIntervalMaxSeconds = 300;

        /// <summary>
        /// Defaults: startx managed and fast writeback on, writeback and sync every 5 seconds, and
        /// a rate limit interval of 30 seconds with a burst of 10000. All of these lie inside their
        /// bounds.
        /// </summary>
        private bool _manageStartx = true;
        private bool _alwaysSyncStartxService;
        private bool _useFastDiskWriteback = true;
        private int _kernelWritebackIntervalSeconds = 5;
        private int _journaldSyncIntervalSeconds = 5;
        private int _journaldRateLimitIntervalSeconds = 30;
        private int _journaldRateLimitBurst = 10000;

        public bool ManageStartx
        {
            get => _manageStartx;
            set
            {
                if (_manageStartx != value)
                {
                    _manageStartx = value;
                    NotifyPropertyChanged(nameof(ManageStartx));
                }
            }
        }

        public bool AlwaysSyncStartxService
        {
            get => _alwaysSyncStartxService;
            set
            {
                if (_alwaysSyncStartxService != value)
                {
                    _alwaysSyncStartxService = value;
                    NotifyPropertyChanged(nameof(AlwaysSyncStartxService));
                }
            }
        }

        public bool UseFastDiskWriteback
        {
            get => _useFastDiskWriteback;
            set
            {
                if (_useFastDiskWriteback != value)
                {
                    _useFastDiskWriteback = value;
                    NotifyPropertyChanged(nameof(UseFastDiskWriteback));
                }
            }
        }

        /// <summary>Kernel writeback interval in seconds.</summary>
        public int KernelWritebackIntervalSeconds
        {
            get => _kernelWritebackIntervalSeconds;
            set
            {
                // The clamped result replaces value, so both the comparison and the store use it.
                // Setting 0 stores 1 and setting 60 stores 30; setting 45 when 30 is already
                // stored raises no event.
                value = Math.Clamp(value, KernelWritebackIntervalMinSeconds, KernelWritebackIntervalMaxSeconds);
                if (_kernelWritebackIntervalSeconds != value)
                {
                    _kernelWritebackIntervalSeconds = value;
                    NotifyPropertyChanged(nameof(KernelWritebackIntervalSeconds));
                }
            }
        }

        /// <summary>journald SyncIntervalSec — interval for sync in seconds.</summary>
        public int JournaldSyncIntervalSeconds
        {
            get => _journaldSyncIntervalSeconds;
            set
            {
                // For example, 0 becomes 1 and 600 becomes 300.
                value = Math.Clamp(value, JournaldSyncIntervalMinSeconds, JournaldSyncIntervalMaxSeconds);
                if (_journaldSyncIntervalSeconds != value)
                {
                    _journaldSyncIntervalSeconds = value;
                    NotifyPropertyChanged(nameof(JournaldSyncIntervalSeconds));
                }
            }
        }

        /// <summary>journald RateLimitInterval — interval for rate limiting in seconds.</summary>
        public int JournaldRateLimitIntervalSeconds
        {
            get => _journaldRateLimitIntervalSeconds;
            set
            {
                // 0 is allowed here because the minimum is 0. 7200 is stored as 3600.
                value = Math.Clamp(value, JournaldRateLimitIntervalMinSeconds, JournaldRateLimitIntervalMaxSeconds);
                if (_journaldRateLimitIntervalSeconds != value)
                {
                    _journaldRateLimitIntervalSeconds = value;
                    NotifyPropertyChanged(nameof(JournaldRateLimitIntervalSeconds));
                }
            }
        }

        /// <summary>journald RateLimitBurst — number of messages before limitation.</summary>
        public int JournaldRateLimitBurst
        {
            get => _journaldRateLimitBurst;
            set
            {
                // Negative values become 0, and 2,000,000 becomes 1,000,000.
                value = Math.Clamp(value, JournaldRateLimitBurstMin, JournaldRateLimitBurstMax);
                if (_journaldRateLimitBurst != value)
                {
                    _journaldRateLimitBurst = value;
                    NotifyPropertyChanged(nameof(JournaldRateLimitBurst));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void NotifyPropertyChanged(string propertyName)
        {
            // Raises through a local copy of the delegate, so the null check and the call see the
            // same subscribers.
            PropertyChangedEventHandler handler = PropertyChanged;
            handler?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
