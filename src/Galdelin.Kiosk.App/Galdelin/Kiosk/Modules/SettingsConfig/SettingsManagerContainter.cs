/*
 * Static holder through which every caller reaches the same SettingsManager.
 */
using Galdelin.Kiosk.Common.Interfaces;
using SettingsConfig;


namespace Galdelin.Kiosk.Modules.SettingsConfig
{
    public static class SettingsManagerContainter
    {
        /// <summary>
        /// The instance SettingsManagerContainer holds, so the program keeps one SettingsManager and
        /// one watcher on its file.
        /// </summary>
        public static SettingsManager SettingsManager => SettingsManagerContainer.SettingsManager;
    }

}
