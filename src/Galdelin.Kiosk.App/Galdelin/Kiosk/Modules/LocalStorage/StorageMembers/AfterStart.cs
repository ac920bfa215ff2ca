using Galdelin.Kiosk.Modules.LocalStorage.StorageMembers.BaseMember;
using Utilities.DataStructures;

namespace Galdelin.Kiosk.Modules.LocalStorage.StorageMembers
{
    /// <summary>
    /// данные которые используются после первого старта ОС
    /// </summary>
    public class AfterStart : BaseStorageMember
    {
        /// <summary>
        /// выполненные отдельные задачи
        /// </summary>
        public SerializableDictionary<string, object> CompletedSingleRunTasks { get; set; } = new SerializableDictionary<string, object>();
    }
}
