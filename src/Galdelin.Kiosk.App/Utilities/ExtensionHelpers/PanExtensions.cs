/*
 * A card number as the kiosk shows it: the first six and the last four digits, the rest as '*'.
 */
namespace Utilities.ExtensionHelpers;

public static class PanExtensions
{
    public static string HidePan(this string pan)
    {
        if (string.IsNullOrEmpty(pan) || pan.Length <= 10)
            return pan;

        return pan[..6] + new string('*', pan.Length - 10) + pan[^4..];
    }
}
