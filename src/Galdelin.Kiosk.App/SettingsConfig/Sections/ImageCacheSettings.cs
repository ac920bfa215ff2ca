/*
 * When cached images are checked and thrown away: a check interval, and an age or a count limit,
 * each of which can be switched on by itself.
 */
using System;

namespace SettingsConfig.Sections
{
    [Serializable]
    public class ImageCacheSettings : SettingsSection
    {
        private int _checkInteval = 60;
        private int _invalidateInterval = 1440;
        private int _invalidationLimit = 1000;
        private bool _useInvalidationInverval;
        private bool _useInvalidationLimit;

        public int CheckInteval { get => _checkInteval; set => Set(ref _checkInteval, value); }
        public int InvalidateInterval { get => _invalidateInterval; set => Set(ref _invalidateInterval, value); }
        public int InvalidationLimit { get => _invalidationLimit; set => Set(ref _invalidationLimit, value); }
        public bool UseInvalidationInverval { get => _useInvalidationInverval; set => Set(ref _useInvalidationInverval, value); }
        public bool UseInvalidationLimit { get => _useInvalidationLimit; set => Set(ref _useInvalidationLimit, value); }
    }
}
