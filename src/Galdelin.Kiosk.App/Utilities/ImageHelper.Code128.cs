/*
 * Images of the encashment check's HTML form (EncashmentCheckToHtmlConverter, EmbedImages): a
 * Code 128 barcode drawn by the printers' Code128Rendering, as a PNG data URI.
 */
using System;
using SkiaSharp;
using Utilities.GenCode128;

namespace Utilities
{
    public static partial class ImageHelper
    {
        /// <summary>
        /// Each bar module is barWeight pixels wide, with the quiet zone on both sides.
        /// </summary>
        public static string GetBarcode128DataUri(string text, int barWeight)
        {
            using var bitmap = Code128Rendering.MakeBarcodeImage(text, barWeight, true);
            using var png = bitmap.Encode(SKEncodedImageFormat.Png, 100);
            return "data:image/png;base64," + Convert.ToBase64String(png.ToArray());
        }
    }
}
