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
        /// Get-only with an initializer, so the instance is built once when the type initializes
        /// and can never be replaced.
        /// </summary>
        public static SettingsManager SettingsManager { get; } = new SettingsManager();
    }

}
