/*
 * The scheduled system tasks (shutdown, sleep, hibernation, low memory, screen off, reboots). It
 * starts empty: the system task dispatcher fills in its defaults when Settings is null.
 */
using System;
using Garvifen.BusinessObjects.SystemEvent;

namespace SettingsConfig.Sections
{
    [Serializable]
    public class SystemEventSettings : SettingsSection
    {
        private SystemTaskSetting[] _settings;

        public SystemTaskSetting[] Settings { get => _settings; set => Set(ref _settings, value); }
    }
}
