/*
 * Grouping modes for entertainment tickets: by hour, by day or all together.
 */
namespace Garvifen.BusinessObjects.Tickets.Entertainments
{
    public enum GroupingTypes
    {
        GroupingByHour,
        GroupingByDay,
        GroupingAllInOne
    }
}
