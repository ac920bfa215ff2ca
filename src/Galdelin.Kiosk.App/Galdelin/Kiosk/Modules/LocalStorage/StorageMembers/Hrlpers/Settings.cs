/*
 * Supplies string keys for the storage members' Properties dictionaries and declares Settings,
 * which keeps all its data in the inherited Properties dictionary.
 */
using Galdelin.Kiosk.Modules.LocalStorage.StorageMembers.BaseMember;
using System.Linq;
using Utilities.DataStructures;

namespace Galdelin.Kiosk.Modules.LocalStorage.StorageMembers.Hrlpers
{
    public static class StorageKeys
    {
        /// <summary>
        /// Each value equals its own name through nameof, so LastExitCode is the string
        /// "LastExitCode", and renaming a constant changes the key looked up in existing files.
        /// </summary>
        public const string LastExitCode = nameof(LastExitCode); // last exit code of app
        public const string LastBackupSettingsTime = nameof(LastBackupSettingsTime); // there is time when last backup settings was copied 
        public const string SettingsBackup = nameof(SettingsBackup); // копия конфигурации теминала на случай чт файл настроек был поврежден
        public const string OnNeedSearchPos = nameof(OnNeedSearchPos); // need searche POS for using posId from DeviceData
    }
}

namespace Galdelin.Kiosk.Modules.LocalStorage.StorageMembers
{
    /// <summary>
    /// на будущее +перенести в него из settings
    /// </summary>
    public class Settings : BaseStorageMember
    {
    }
}
