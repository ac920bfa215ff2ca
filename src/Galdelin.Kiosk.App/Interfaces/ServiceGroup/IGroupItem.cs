/*
 * Read-only service group entry: id, image path, language id and sort order.
 */
using System;

namespace Interfaces.ServiceGroup
{
    public interface IGroupItem
    {
        int ID { get; }
        Uri ImagePath { get; }
        int LanguageID { get; }
        int SortOrder { get; }
    }
}
