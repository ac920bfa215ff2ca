/*
 * Holds one SettingsManager, created once when the type initialises and shared by all callers.
 */
namespace Galdelin.Kiosk.Modules.SettingsConfig
{
    public static class SettingsManagerContainer
    {
        public static global::SettingsConfig.SettingsManager SettingsManager { get; } = new global::SettingsConfig.SettingsManager();
    }
}
