/*
 * Random whole numbers for the data handlers (035 spreads the rewritten times of payments over a
 * random number of milliseconds).
 */
namespace Galdelin.Kiosk.Utilities;

public static class RandomHelper
{
    /// <summary>
    /// A number from min up to, but not including, max.
    /// </summary>
    public static int Get(int min, int max) => Random.Shared.Next(min, max);
}
