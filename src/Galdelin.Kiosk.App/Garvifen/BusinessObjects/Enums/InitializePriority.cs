/*
 * Ui is -1, Critical through Minor run from 0 to 5, and None is 999.
 */
namespace Garvifen.BusinessObjects.Enums
{
    public enum InitializePriority
    {
        Ui = -1,
        Critical,
        Major,
        High,
        Normal,
        Low,
        Minor,
        None = 999,

        // Other names the callers use for the members above.
        LOW = Low,
        Medium = Normal,
        Last = Minor,
        fuction = Normal
    }
}
