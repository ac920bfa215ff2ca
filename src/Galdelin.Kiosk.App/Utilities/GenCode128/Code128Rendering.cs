/*
 * Draws Code 128 barcodes as SkiaSharp bitmaps for the printers that print barcodes as images. The
 * bars come from ZXing.Net's Code 128 encoder (it picks code sets A, B and C itself); this class
 * lays them out: bar width, quiet zone, height, rotation, and the text line of the Windows printer.
 */
using System;
using Interfaces.Printers.Enum;
using SkiaSharp;
using ZXing.OneD;

namespace Utilities.GenCode128;

public static class Code128Rendering
{
    /// <summary>
    /// Ten modules of white on each side when addQuietZone is set.
    /// </summary>
    private const int QuietZoneModules = 10;

    /// <summary>
    /// Each module is barWeight pixels wide; the height is the width times heightCoefficient, at
    /// least one pixel. Text the encoder cannot hold throws ArgumentException.
    /// </summary>
    public static SKBitmap MakeBarcodeImage(string text, int barWeight, bool addQuietZone, float heightCoefficient = 0.15f)
    {
        var modules = new Code128Writer().encode(text);
        var quiet = addQuietZone ? QuietZoneModules : 0;
        var width = (modules.Length + 2 * quiet) * barWeight;
        var height = Math.Max(1, (int)(width * heightCoefficient));
        var bitmap = new SKBitmap(width, height);
        using var canvas = new SKCanvas(bitmap);
        using var paint = new SKPaint { Color = SKColors.Black, IsAntialias = false };
        canvas.Clear(SKColors.White);
        for (var i = 0; i < modules.Length; i++)
        {
            if (modules[i])
            {
                canvas.DrawRect((quiet + i) * barWeight, 0, barWeight, height, paint);
            }
        }
        return bitmap;
    }

    /// <summary>
    /// Turns the image so that it reads as it would from the given origin: LeftBottom and
    /// RightTop a quarter turn (width and height swap), BottomRight a half turn; any other origin
    /// returns the image as it is.
    /// </summary>
    public static SKBitmap RotateBitmap(SKBitmap bitmap, SKEncodedOrigin origin)
    {
        var degrees = origin switch
        {
            SKEncodedOrigin.LeftBottom => 270,
            SKEncodedOrigin.RightTop => 90,
            SKEncodedOrigin.BottomRight => 180,
            _ => 0
        };
        if (degrees == 0)
        {
            return bitmap;
        }
        var swap = degrees != 180;
        var rotated = new SKBitmap(swap ? bitmap.Height : bitmap.Width, swap ? bitmap.Width : bitmap.Height);
        using var canvas = new SKCanvas(rotated);
        canvas.Clear(SKColors.White);
        canvas.Translate(rotated.Width / 2f, rotated.Height / 2f);
        canvas.RotateDegrees(degrees);
        canvas.DrawBitmap(bitmap, -bitmap.Width / 2f, -bitmap.Height / 2f);
        return rotated;
    }

    /// <summary>
    /// The bars (module width 2, quiet zone, height scale times the width) scaled down to maxWidth
    /// when wider, with the text in a 10 pt line at the given dpi above them (beforeText) or below,
    /// both placed by align on a canvas maxWidth wide.
    /// </summary>
    public static SKBitmap GetBarcode128AsImage(string text, bool beforeText, AlignType align, float dpi, float scale, int maxWidth)
    {
        using var bars = MakeBarcodeImage(text, 2, true, scale).ResizeBitmap(maxWidth);
        using var font = new SKFont(SKTypeface.Default, 10 * dpi / 72f);
        using var paint = new SKPaint { Color = SKColors.Black, IsAntialias = true };
        var lineHeight = (int)Math.Ceiling(font.Spacing);
        var image = new SKBitmap(Math.Max(maxWidth, bars.Width), bars.Height + lineHeight);
        using var canvas = new SKCanvas(image);
        canvas.Clear(SKColors.White);
        float Left(float width) => align switch
        {
            AlignType.Center => (image.Width - width) / 2f,
            AlignType.Right => image.Width - width,
            _ => 0
        };
        var barsTop = beforeText ? lineHeight : 0;
        canvas.DrawBitmap(bars, Left(bars.Width), barsTop);
        var textTop = beforeText ? 0 : bars.Height;
        canvas.DrawText(text, Left(font.MeasureText(text)), textTop - font.Metrics.Ascent, SKTextAlign.Left, font, paint);
        return image;
    }
}
