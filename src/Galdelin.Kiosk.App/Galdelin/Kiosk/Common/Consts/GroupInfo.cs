/*
 * A group of services as its button shows it: the group's id, name, the UID of the name's
 * translation (0: none, the name is shown) and its icon. ServiceGroupMap makes one from a group of
 * the services table.
 */
using Galdelin.Kiosk.Data.Model.Services;

namespace Galdelin.Kiosk.Common.Consts
{
    public class GroupInfo
    {
        public int GroupId { get; set; }

        public string Name { get; set; }

        public int Uid { get; set; }

        public string IconSrc { get; set; }
    }

    public static class ServiceGroupMap
    {
        /// <summary>Null for no group.</summary>
        public static GroupInfo GetGroupInfo(ServiceGroup group)
            => group == null ? null : new GroupInfo { GroupId = group.Id, Name = group.Name };
    }
}
