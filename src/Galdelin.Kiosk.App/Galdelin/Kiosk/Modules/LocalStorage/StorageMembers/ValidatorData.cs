using Galdelin.Kiosk.Modules.LocalStorage.StorageMembers.BaseMember;

namespace Galdelin.Kiosk.Modules.LocalStorage.StorageMembers
{
    /// <summary>
    /// на будущее +перенести в него из settings
    /// </summary>
    public class ValidatorData : BaseStorageMember
    {
    }
}
