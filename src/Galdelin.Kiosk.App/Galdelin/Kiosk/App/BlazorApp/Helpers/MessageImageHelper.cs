/*
 * Replaces bare qr and img tags in message text with inline image HTML. ToHtml finds each tag with
 * MediaTagRegex. A qr payload is encoded into a PNG QR code through GetQrCodeDataUri, while an img
 * payload is treated as Base64 image data and checked by GetImageDataUri. Either result is wrapped
 * by BuildImg, and tags whose payload is empty or not valid Base64 are removed from the output.
 */
using System;
using System.Text.RegularExpressions;

namespace Galdelin.Kiosk.App.BlazorApp.Helpers;

/// <summary>
/// Renders <c>&lt;qr&gt;</c> and <c>&lt;img&gt;</c> tags inside message content.
/// <c>&lt;qr&gt;</c> is replaced with an inline QR-code image; <c>&lt;img&gt;</c>
/// with an inline picture.
/// </summary>
public static class MessageImageHelper
{
    // Normalised size of every QR code, CSS width and height.
    private const int QrSize = 320;

    /// <summary>
    /// Matches only tags without attributes, so an ordinary img with a src attribute passes through
    /// unchanged. The backreference makes the closing tag match the opening one, the lazy body
    /// stops at the first closing tag, and Singleline lets the payload span lines.
    /// </summary>
    private static readonly Regex MediaTagRegex = new("<(qr|img)\\s*>(.*?)</\\1\\s*>",
        RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);

    public static bool HasMedia(string text)
    {
        // Null or empty text counts as having no media, so ToHtml returns it unchanged.
        return !string.IsNullOrEmpty(text) && MediaTagRegex.IsMatch(text);
    }

    /// <summary>Replaces <c>&lt;qr&gt;</c> and <c>&lt;img&gt;</c> tags with inline images.</summary>
    public static string ToHtml(string text)
    {
        if (!HasMedia(text))
        {
            return text;
        }

        return MediaTagRegex.Replace(text, m =>
        {
            // The payload is trimmed, so a tag holding only whitespace is also dropped.
            var payload = m.Groups[2].Value.Trim();
            if (payload.Length == 0)
            {
                return string.Empty;
            }

            // The tag name comparison ignores case, matching the case-insensitive pattern.
            if (string.Equals(m.Groups[1].Value, "qr", StringComparison.OrdinalIgnoreCase))
            {
                // 320 px fixed size; rendered at 10 px per module.
                return BuildImg(GetQrCodeDataUri(payload), "qr", $"width:{QrSize}px;height:{QrSize}px;");
            }

            var img = GetImageDataUri(payload);
            return img != null ? BuildImg(img, "image", null) : string.Empty;
        });
    }

    /// <summary>
    /// Renders the text as a QR code, returned as a data URI (ECC level M).
    /// Pixel size = pixelsPerModule × module count, plus a 4-module quiet zone.
    /// </summary>
    public static string GetQrCodeDataUri(string text, int pixelsPerModule = 10)
    {
        using var generator = new QRCoder.QRCodeGenerator();
        using var data = generator.CreateQrCode(text, QRCoder.QRCodeGenerator.ECCLevel.M);
        using var qrCode = new QRCoder.PngByteQRCode(data);

        // The bitmap's pixel size grows with the module count, which depends on payload length.
        // ToHtml fixes the displayed size with CSS instead.
        var png = qrCode.GetGraphic(pixelsPerModule);
        return "data:image/png;base64," + Convert.ToBase64String(png);
    }

    /// <summary>
    /// Turns an image Base64 string into a <c>data:image/...;base64,</c> URI.
    /// Accepts a bare Base64 string or a data URI (the original media type is
    /// replaced by the one derived from the bytes). Returns null for invalid Base64.
    /// </summary>
    public static string GetImageDataUri(string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return null;
        }

        int comma = value.IndexOf(',');
        // The media-type prefix is stripped only when a comma is present. Everything up to and
        // including the first comma is dropped.
        if (value.TrimStart().StartsWith("data:", StringComparison.OrdinalIgnoreCase) && comma >= 0)
        {
            value = value.Substring(comma + 1);
        }

        // Base64 split across lines or padded with spaces is joined before decoding.
        value = Regex.Replace(value, @"\s+", string.Empty);
        if (value.Length == 0)
        {
            return null;
        }

        byte[] bytes;
        try
        {
            // Decoding serves only to validate the text and read its leading bytes; the returned
            // URI carries the whitespace-free Base64 text itself.
            bytes = Convert.FromBase64String(value);
        }
        catch (FormatException)
        {
            return null;
        }

        return "data:" + GetImageMime(bytes) + ";base64," + value;
    }

    // Detect the image type from its magic bytes, defaulting to PNG.
    private static string GetImageMime(byte[] b)
    {
        // Signatures are tested in this order. The WebP test needs at least twelve bytes because
        // it also checks bytes 8 to 11.
        if (b.Length >= 3 && b[0] == 0xFF && b[1] == 0xD8 && b[2] == 0xFF)
        {
            return "image/jpeg";
        }

        if (b.Length >= 3 && b[0] == 0x47 && b[1] == 0x49 && b[2] == 0x46)
        {
            return "image/gif";
        }

        if (b.Length >= 2 && b[0] == 0x42 && b[1] == 0x4D)
        {
            return "image/bmp";
        }

        if (b.Length >= 12 && b[0] == 0x52 && b[1] == 0x49 && b[2] == 0x46 && b[3] == 0x46 &&
            b[8] == 0x57 && b[9] == 0x45 && b[10] == 0x42 && b[11] == 0x50)
        {
            return "image/webp";
        }

        // Any bytes matching no signature, including data that is not an image at all, are
        // labelled PNG.
        return "image/png";
    }

    private static string BuildImg(string dataUri, string alt, string style)
    {
        // A null or empty style omits the attribute entirely. The alt text is "qr" or "image" by
        // tag, and the span carries the message-image class.
        var styleAttribute = string.IsNullOrEmpty(style) ? string.Empty : $" style=\"{style}\"";
        return $"<span class=\"message-image\"><img src=\"{dataUri}\" alt=\"{alt}\"{styleAttribute}/></span>";
    }
}
