/*
 * Sources of a file change: startup, modification while running, or changed settings.
 */
namespace Garvifen.BusinessObjects.Files
{
    public enum FileChangeSource
    {
        Startup = 1,

        FileModifiedWhileRunning = 2,

        ChangedSettings = 3
    }
}
