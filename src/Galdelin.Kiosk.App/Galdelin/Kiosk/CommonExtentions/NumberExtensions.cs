/*
 * A number turned negative (an interval to go back in time by).
 */
namespace Galdelin.Kiosk.CommonExtentions;

public static class NumberExtensions
{
    public static int ToNegative(this int value) => -Math.Abs(value);
}
