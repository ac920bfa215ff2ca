/*
 * Gives a service group's image, sort order and uid by group id.
 */
using System;

namespace Interfaces.ServiceGroup
{
    public interface IGroupDictionary : IInitializable
    {
        Uri GetImage(int groupId);
        int GetSortOrder(int groupId);
        int GetUid(int groupId);
    }
}
