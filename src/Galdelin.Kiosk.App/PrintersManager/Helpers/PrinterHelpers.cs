/*
 * Gathers static helpers for receipt printing: listing serial ports, making QR codes, rendering
 * wrapped and styled text to an image, packing an SKBitmap into one-bit-per-pixel bytes, splitting
 * byte responses on a separator, and converting between SKBitmap and System.Drawing.Bitmap. There
 * are two QR paths: one draws through System.Drawing and decodes the PNG, and two draw QRCoder
 * module matrices straight onto SKBitmaps. Printer settings are resolved once through the
 * dependency manager when the class is first used, and the QR methods read their error correction
 * level from them. TextToImage depends on WrapTextToLines, which measures with
 * MeasureTextWithSpacing, and ImageToArray depends on GetImageSize and Round for its padded size.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Ports;
using System.Runtime.InteropServices;
using Interfaces.Printers.Enum;
using Galdelin.Kiosk.Utilities.Common.DI;
using QRCoder;
using Gma.QrCodeNet.Encoding;
using SettingsConfig;
using SettingsConfig.Sections;
using SkiaSharp;
using PrinterFontSettings = Interfaces.Printers.FontSettings;

namespace PrintersManager.Helpers;

public static class PrinterHelpers
{
    /// <summary>
    /// Resolved in the static initializer, so a failure to resolve SettingsManager makes every
    /// member of this class throw a type initialization error; the settings object is captured once
    /// and never replaced.
    /// </summary>
    private static Settings _settings = DependencyManager.Resolve<SettingsManager>().Settings;

    public static PrintersSettings PrintersSettings => _settings.PrintersSettings;

    public static List<string> GetAvailableComPorts()
    {
        List<string> ports = new List<string>();
        // Array.Sort uses string comparison, so "COM10" sorts before "COM2"; each call returns a
        // new list, which is empty when no ports exist.
        string[] _ports = System.IO.Ports.SerialPort.GetPortNames();
        Array.Sort(_ports);
        ports.AddRange(_ports);

        return ports;
    }

    /// <summary>
    /// Renders 10-pixel modules with a two-module quiet zone into a PNG in memory, then decodes it
    /// into an SKBitmap.
    /// </summary>
    public static SKBitmap QrCodeFromText(string text)
    {
        QRCodeData qrData = new QRCodeGenerator().CreateQrCode(text, MapToECCLevel(PrintersSettings.QrErrorCorrectionLevel));
        // QRCoder draws a four-module quiet zone or none, so the code is drawn without one and
        // the two modules (20 pixels) are added around it.
        using var code = SKBitmap.Decode(new PngByteQRCode(qrData).GetGraphic(10, false));
        var skBitmap = new SKBitmap(code.Width + 40, code.Height + 40);
        using (var canvas = new SKCanvas(skBitmap))
        {
            canvas.Clear(SKColors.White);
            canvas.DrawBitmap(code, 20, 20);
        }
        return skBitmap;
    }

    public static SKBitmap GenerateQrCode(string data)
    {
        QRCodeGenerator qrGenerator = new QRCodeGenerator();
        // The two false arguments and EciMode.Default leave the text encoding at QRCoder's
        // defaults, and -1 lets QRCoder pick the smallest version that fits the data.
        QRCodeData qrData = qrGenerator.CreateQrCode(
            data,
            MapToECCLevel(PrintersSettings.QrErrorCorrectionLevel),
            false,
            false,
            QRCodeGenerator.EciMode.Default,
            -1);

        int moduleCount = qrData.ModuleMatrix.Count;
        const int modulePixelSize = 10;
        // Each module becomes a 10x10 pixel square, so a 25-module matrix gives a 250x250 bitmap.
        int bitmapSize = moduleCount * modulePixelSize;

        var bitmap = new SKBitmap(bitmapSize, bitmapSize);
        using (var canvas = new SKCanvas(bitmap))
        {
            canvas.Clear(SKColors.White);

            using (var paint = new SKPaint { Color = SKColors.Black })
            {
                for (int y = 0; y < moduleCount; y++)
                {
                    for (int x = 0; x < moduleCount; x++)
                    {
                        if (qrData.ModuleMatrix[y][x])
                        {
                            canvas.DrawRect(
                                x * modulePixelSize,
                                y * modulePixelSize,
                                modulePixelSize,
                                modulePixelSize,
                                paint);
                        }
                    }
                }
            }
        }

        return bitmap;
    }

    /// <summary>
    /// Produces the same image as GenerateQrCode, but fills a pixel array directly instead of
    /// drawing rectangles on a canvas.
    /// </summary>
    public static SKBitmap GenerateQrCodeFast(string data)
    {
        QRCodeGenerator qrGenerator = new QRCodeGenerator();
        QRCodeData qrData = qrGenerator.CreateQrCode(
            data,
            MapToECCLevel(PrintersSettings.QrErrorCorrectionLevel),
            false,
            false,
            QRCodeGenerator.EciMode.Default,
            -1);

        int moduleCount = qrData.ModuleMatrix.Count;
        const int modulePixelSize = 10;
        int bitmapSize = moduleCount * modulePixelSize;

        var bitmap = new SKBitmap(bitmapSize, bitmapSize, SKColorType.Rgba8888, SKAlphaType.Premul);

        // Оптимизированная заливка фона
        SKColor[] pixels = bitmap.Pixels;
        SKColor bgColor = SKColors.White;
        for (int i = 0; i < pixels.Length; i++)
        {
            pixels[i] = bgColor;
        }

        SKColor black = SKColors.Black;

        // Оптимизированный проход по модулям
        for (int y = 0; y < moduleCount; y++)
        {
            int startY = y * modulePixelSize;
            for (int x = 0; x < moduleCount; x++)
            {
                if (qrData.ModuleMatrix[y][x])
                {
                    int startX = x * modulePixelSize;

                    // Заполнение блока модуля
                    for (int py = 0; py < modulePixelSize; py++)
                    {
                        // The bitmap is square, so a row is bitmapSize pixels wide; module (2, 3)
                        // starts at index (30 * bitmapSize) + 20.
                        int rowOffset = (startY + py) * bitmapSize;
                        int pixelOffset = rowOffset + startX;
                        for (int px = 0; px < modulePixelSize; px++)
                        {
                            pixels[pixelOffset + px] = black;
                        }
                    }
                }
            }
        }

        // Устанавливаем массив пикселей обратно
        bitmap.Pixels = pixels;

        return bitmap;
    }

    /// <summary>
    /// Maps each level one to one; any other value throws ArgumentException.
    /// </summary>
    public static QRCodeGenerator.ECCLevel MapToECCLevel(ErrorCorrectionLevel errorCorrectionLevel)
    {
        return errorCorrectionLevel switch
        {
            ErrorCorrectionLevel.L => QRCodeGenerator.ECCLevel.L,
            ErrorCorrectionLevel.M => QRCodeGenerator.ECCLevel.M,
            ErrorCorrectionLevel.Q => QRCodeGenerator.ECCLevel.Q,
            ErrorCorrectionLevel.H => QRCodeGenerator.ECCLevel.H,
            _ => throw new ArgumentException($"Невідомий рівень корекції: {errorCorrectionLevel}")
        };
    }

    /// <summary>
    /// Uses 0x7C, the ASCII '|', as the separator.
    /// </summary>
    public static List<byte[]> SplitCommand(this IEnumerable<byte> response)
    {
        return SplitCommand(response, 0x7C);
    }

    /// <summary>
    /// Each separator closes one segment, and consecutive separators give empty arrays. Bytes after
    /// the last separator are not returned: [1, 0x7C, 2, 3, 0x7C, 4] gives [[1], [2, 3]]. Empty
    /// input gives an empty list.
    /// </summary>
    public static List<byte[]> SplitCommand(IEnumerable<byte> response, byte splitter)
    {
        var result = new List<byte[]>();
        var current = new List<byte>();
        foreach (var b in response)
        {
            if (b == splitter)
            {
                result.Add(current.ToArray());
                current.Clear();
            }
            else
            {
                current.Add(b);
            }
        }

        return result;
    }

    /// <summary>
    /// Rounds a non-negative number up to the next multiple of round, so 383 and 8 give 384, while
    /// 384 stays 384. A round of zero throws DivideByZeroException.
    /// </summary>
    private static int Round(int number, int round)
    {
        if (number % round > 0) //kratno
        {
            var buf = number / round;
            number = (buf + 1) * round;
        }

        return number;
    }

    /// <summary>
    /// Bits come least significant first, so 0x05 gives [1, 0, 1, 0, 0, 0, 0, 0].
    /// </summary>
    public static List<int> GetBits(this byte asb)
    {
        return new List<int>
        {
            (asb >> 0) & 1, (asb >> 1) & 1, (asb >> 2) & 1, (asb >> 3) & 1,
            (asb >> 4) & 1, (asb >> 5) & 1, (asb >> 6) & 1, (asb >> 7) & 1
        };
    }

    /// <summary>
    /// Pads both sides up to a multiple of i, so a 100x50 image with i = 8 gives 104x56.
    /// </summary>
    public static SKPointI GetImageSize(SKBitmap image, int i = 8)
    {
        // SKBitmap имеет Width и Height напрямую
        return new SKPointI(Round(image.Width, i), Round(image.Height, i));
    }

    /// <summary>
    /// Packs pixels row by row into bytes, with the most significant bit first and a set bit
    /// meaning dark. Every row starts a new byte.
    /// </summary>
    public static byte[] ImageToArray(SKBitmap image, int i = 8)
    {
        var originalWidth = image.Width;
        var originalHeight = image.Height;

        SKPointI point = GetImageSize(image, i);
        var width = point.X;
        var height = point.Y;
        var arr = new List<byte>();
        var x = 0;
        var y = 0;
        byte b = 0;
        var p = 0;
        while (p < originalWidth * height)
        {
            for (byte j = 0; j < 8; j++)
            {
                if (p < originalWidth * originalHeight) //add
                {
                    var pixel = image.GetPixel(x, y);
                    // Weighted luminance ignores alpha, so a pixel darker than 127 sets its bit:
                    // pure black and grey (100, 100, 100) set it, and white leaves it clear.
                    int luminance = (int)((pixel.Red * 0.30) + (pixel.Green * 0.59) + (pixel.Blue * 0.11));
                    if (luminance < 127)
                    {
                        b |= (byte)(1 << (7 - j));
                    }
                }

                x++;
                if (x >= originalWidth)
                {
                    y++;
                    // At the end of a row the padding width is added to j, which ends the current
                    // byte and leaves its remaining low bits zero. With a width of 10 and i = 8,
                    // each row gives two bytes, and the second holds pixels 8 and 9 in its top two
                    // bits.
                    j += (byte)(width - originalWidth);
                    x = 0;
                }

                p++;
            }

            // Once p passes the real pixel count, no pixels are read and the bytes added stay
            // zero.
            arr.Add(b);
            b = 0;
        }

        return arr.ToArray();
    }

    /// <summary>
    /// Null gives null. The bitmap is passed through a PNG in memory, so colour type and alpha are
    /// converted by the codecs.
    /// </summary>
    public static System.Drawing.Bitmap ToBitmap(this SKBitmap skBitmap)
    {
        if (skBitmap == null)
            return null;

        // Конвертация SKBitmap в System.Drawing.Bitmap
        using (var image = SKImage.FromBitmap(skBitmap))
        using (var data = image.Encode(SKEncodedImageFormat.Png, 100)) // Кодируем в PNG
        using (var stream = new MemoryStream(data.ToArray()))
        using (var loaded = new System.Drawing.Bitmap(stream))
        {
            return new System.Drawing.Bitmap(loaded);
        }
    }

    /// <summary>
    /// Null text becomes empty and null settings become defaults. The image width is always
    /// maxWidth (at least 1), and the height grows with the number of wrapped lines.
    /// </summary>
    public static SKBitmap TextToImage(string text, PrinterFontSettings fontSettings, int maxWidth)
    {
        if (text == null) text = string.Empty;
        if (fontSettings == null)
        {
            // default, если не задано
            fontSettings = new PrinterFontSettings();
        }

        // Масштабирование: размер в пикселях = max(6, CharSize)
        float pixelSize = Math.Max(6, (float)fontSettings.CharSize);

        // Название шрифта — используем стандартное, можно расширить конфигурацию
        string fontName = "Tahoma";

        // Настройки стиля
        var skWeight = fontSettings.Bold ? SKFontStyleWeight.Bold : SKFontStyleWeight.Normal;
        var skSlant = fontSettings.Italic ? SKFontStyleSlant.Italic : SKFontStyleSlant.Upright;

        using (var skTypeface = SKTypeface.FromFamilyName(fontName, skWeight, SKFontStyleWidth.Normal, skSlant))
        {
            // Создание шрифта SkiaSharp
            using var paint = new SKPaint
            {
                Typeface = skTypeface,
                TextSize = pixelSize,
                IsAntialias = true,
                Color = SKColors.Black,
                SubpixelText = true,
            };

            // Расчет метрик
            var metrics = paint.FontMetrics;
            // Ascent is negative in Skia, so with ascent -20 and descent 5 the font height is 25,
            // the row spacing is 5 and the line height is 30.
            float fontHeight = Math.Abs(metrics.Descent - metrics.Ascent);
            float rowSpacing = fontHeight * 0.2f; // Межстрочный интервал = 20% от высоты шрифта

            float lineHeight = fontHeight + rowSpacing;

            // Перенос слов для заданной ширины
            var lines = WrapTextToLines(text, paint, maxWidth, fontSettings.CharSpacing);

            // Создание изображения итоговой высоты/ширины
            int imgWidth = Math.Max(1, maxWidth);
            // One extra font height is added below the lines, so 3 lines of 30 give ceil(90 + 25)
            // = 115 pixels. Empty text still wraps to one empty line.
            int imgHeight = Math.Max(1, (int)Math.Ceiling(lines.Count * lineHeight + fontHeight));

            var bitmap = new SKBitmap(imgWidth, imgHeight, true);

            using (var canvas = new SKCanvas(bitmap))
            {
                canvas.Clear(SKColors.White);

                // Позиция первой строки по Y
                float y = -metrics.Ascent;

                // The first baseline sits at -Ascent, so the tops of the glyphs touch the image
                // top, and each following line moves down by lineHeight.
                foreach (var line in lines)
                {
                    float lineWidth = paint.MeasureText(line);
                    float x = 0;

                    // Выравнивание по горизонтали
                    switch (fontSettings.AlignType)
                    {
                        case AlignType.Center:
                            // Alignment measures without CharSpacing, so CharSpacing changes only
                            // where lines break. For a width of 576 and a line of 200, the line
                            // starts at 188.
                            x = (imgWidth - lineWidth) / 2f;
                            break;
                        case AlignType.Right:
                            // A line wider than the image gets a negative x and is clipped on the
                            // left.
                            x = imgWidth - lineWidth;
                            break;
                        case AlignType.Left:
                        default:
                            x = 0;
                            break;
                    }

                    canvas.DrawText(line, x, y, paint);

                    if (fontSettings.Underline)
                    {
                        // Рисуем линию под текстом
                        float underlineY = y + (metrics.Descent / 2);
                        // The underline is drawn half a descent below the baseline, with a stroke
                        // of pixelSize / 12 that is never thinner than 1, so a 24 px font gets a 2
                        // px line.
                        using (var underlinePaint = new SKPaint
                        {
                            Color = paint.Color,
                            StrokeWidth = Math.Max(1, pixelSize / 12),
                            IsAntialias = true,
                            Style = SKPaintStyle.Stroke
                        })
                        {
                            canvas.DrawLine(x, underlineY, x + lineWidth, underlineY, underlinePaint);
                        }
                    }

                    y += lineHeight;
                }

                canvas.Flush();
            }

            return bitmap;
        }
    }

    // Перенос слов, учитывает maxWidth и правила "слово только целиком, если помещается"
    // charSpacing — дополнительное межбуквенное расстояние, учитывается при вычислении ширины строки
    private static List<string> WrapTextToLines(string text, SKPaint paint, int maxWidth, float charSpacing = 0)
    {
        var lines = new List<string>();

        // Only "\r\n" is turned into "\n", so a lone "\r" stays in the text; an empty paragraph
        // becomes a blank line.
        var paragraphs = text.Replace("\r\n", "\n").Split('\n');
        foreach (var paragraph in paragraphs)
        {
            if (string.IsNullOrEmpty(paragraph))
            {
                lines.Add(string.Empty);
                continue;
            }

            // Splitting on single spaces keeps runs of spaces as empty words, which are joined
            // back with spaces; leading spaces before the first word are dropped.
            var words = paragraph.Split(' ');
            string current = "";
            foreach (var word in words)
            {
                string test = string.IsNullOrEmpty(current) ? word : current + " " + word;
                float w = MeasureTextWithSpacing(paint, test, charSpacing);
                if (w <= maxWidth)
                {
                    current = test;
                }
                else
                {
                    // A word that overflows after earlier text moves to a new line whole, even
                    // when it is wider than maxWidth. Only a word that starts a line is broken by
                    // characters.
                    if (!string.IsNullOrEmpty(current))
                    {
                        lines.Add(current);
                        current = word;
                    }
                    else
                    {
                        // Слово длинное — разбиваем по символам если не влезает целиком
                        string partial = "";
                        // Characters are added while they fit, and a character that does not fit
                        // starts a new piece. A single character wider than maxWidth still gets
                        // its own line.
                        foreach (char c in word)
                        {
                            string test2 = partial + c;
                            float w2 = MeasureTextWithSpacing(paint, test2, charSpacing);
                            if (w2 <= maxWidth)
                            {
                                partial = test2;
                            }
                            else
                            {
                                if (!string.IsNullOrEmpty(partial))
                                    lines.Add(partial);
                                // Если даже один символ не помещается — все равно рисуем (но это крайний случай)
                                partial = c.ToString();
                            }
                        }

                        // The last piece of a broken word stays open, so the words that follow can
                        // continue on the same line.
                        current = partial;
                    }
                }
            }

            if (!string.IsNullOrEmpty(current))
                lines.Add(current);
        }

        return lines;
    }

    // Измеряет ширину текста с учетом charSpacing
    private static float MeasureTextWithSpacing(SKPaint paint, string text, float charSpacing)
    {
        if (string.IsNullOrEmpty(text))
            return 0;

        // Для нулевого интервала используем быстрый метод
        if (Math.Abs(charSpacing) < 0.0001f)
        {
            return paint.MeasureText(text);
        }

        // Adds spacing between characters, counted in UTF-16 units: "abcd" measuring 40 with a
        // spacing of 2 gives 40 + 3 * 2 = 46. A negative spacing narrows the result.
        float totalWidth = paint.MeasureText(text);
        int charCount = text.Length;

        // Добавляем интервал между символами
        // Интервал применяется после каждого символа, кроме последнего
        return totalWidth + (Math.Max(0, charCount - 1) * charSpacing);
    }

    /// <summary>
    /// Same PNG round trip as ToBitmap, but called as a plain method.
    /// </summary>
    public static System.Drawing.Bitmap SKBitmapToBitmap(SKBitmap skBitmap)
    {
        if (skBitmap == null)
            return null;

        using (var image = SKImage.FromBitmap(skBitmap))
        using (var data = image.Encode(SKEncodedImageFormat.Png, 100)) // Кодируем в PNG
        using (var stream = new MemoryStream(data.ToArray()))
        using (var loaded = new System.Drawing.Bitmap(stream))
        {
            return new System.Drawing.Bitmap(loaded);
        }
    }

    /// <summary>
    /// Copies raw rows into a 32bppArgb bitmap without converting them, so colours come out right
    /// only when the SKBitmap's memory layout already matches GDI+ byte order and alpha form. Zero
    /// width or height gives null.
    /// </summary>
    public static System.Drawing.Bitmap SKBitmapToBitmapSafe(SKBitmap skBitmap)
    {
        if (skBitmap == null)
            return null;

        // Получаем информацию о SKBitmap
        var info = skBitmap.Info;
        int width = info.Width;
        int height = info.Height;

        if (width == 0 || height == 0)
            return null;

        // Создаем Bitmap
        var bitmap = new System.Drawing.Bitmap(
            width,
            height,
            PixelFormat.Format32bppArgb);

        var rect = new System.Drawing.Rectangle(0, 0, width, height);
        var bitmapData = bitmap.LockBits(rect,
            System.Drawing.Imaging.ImageLockMode.WriteOnly,
            PixelFormat.Format32bppArgb);

        try
        {
            using (var pixmap = skBitmap.PeekPixels())
            {
                if (pixmap == null)
                    throw new InvalidOperationException("SKBitmap.PeekPixels returned null");

                // Получаем указатель на пиксели SKBitmap
                IntPtr skPtr = pixmap.GetPixels();
                int rowBytes = pixmap.RowBytes;

                // Копируем данные строка за строкой
                int bmpStride = Math.Abs(bitmapData.Stride);
                // Copies only as many bytes as both rows hold, so differing padding in either
                // stride is never read or written past.
                byte[] buffer = new byte[Math.Min(rowBytes, bmpStride)];

                for (int y = 0; y < height; y++)
                {
                    // Копируем строку из SKBitmap
                    IntPtr srcRow = IntPtr.Add(skPtr, y * rowBytes);
                    IntPtr dstRow = IntPtr.Add(bitmapData.Scan0, y * bmpStride);

                    // Копируем данные в буфер .NET
                    Marshal.Copy(srcRow, buffer, 0, buffer.Length);

                    // Копируем в Bitmap
                    Marshal.Copy(buffer, 0, dstRow, buffer.Length);
                }
            }
        }
        finally
        {
            // UnlockBits runs even when copying throws, so the bitmap is never left locked.
            bitmap.UnlockBits(bitmapData);
        }

        return bitmap;
    }

    /// <summary>
    /// Saves to PNG and rewinds the stream to its start so SKBitmap.Decode reads the whole image;
    /// null gives null.
    /// </summary>
    public static SKBitmap BitmapToSKBitmap_Simple(System.Drawing.Bitmap bmp)
    {
        if (bmp == null)
            return null;

        using (var stream = new MemoryStream())
        {
            bmp.Save(stream, ImageFormat.Png);
            stream.Seek(0, SeekOrigin.Begin);
            return SKBitmap.Decode(stream);
        }
    }
}
