/*
 * Sources of a file change: startup, modification while running, or changed settings.
 * OnStartup, SettingIsChangedExternally and SettingChanged are the names the settings watcher
 * uses for the same three values.
 */
namespace Garvifen.BusinessObjects.Files
{
    public enum FileChangeSource
    {
        Startup = 1,

        FileModifiedWhileRunning = 2,

        ChangedSettings = 3,

        OnStartup = Startup,

        SettingIsChangedExternally = FileModifiedWhileRunning,

        SettingChanged = ChangedSettings
    }
}
