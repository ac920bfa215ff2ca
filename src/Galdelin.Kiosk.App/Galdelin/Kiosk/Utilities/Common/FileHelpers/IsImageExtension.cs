/*
 * Tells a picture from other media by its file name's extension (case ignored): the ad player
 * shows pictures as images and everything else as video.
 */
namespace Galdelin.Kiosk.Utilities.Common.FileHelpers;

public static class IsImageExtension
{
    private static readonly HashSet<string> ImageExtensions = new(StringComparer.OrdinalIgnoreCase)
    {
        ".jpg", ".jpeg", ".png", ".gif", ".bmp", ".webp", ".svg",
    };

    public static bool IsImageByExtension(string fileName)
        => !string.IsNullOrEmpty(fileName) && ImageExtensions.Contains(Path.GetExtension(fileName));
}
