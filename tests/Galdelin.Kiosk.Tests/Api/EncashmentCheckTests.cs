using System.Text.RegularExpressions;
using Galdelin.Kiosk.Processing.Encashment;
using SkiaSharp;
using ZXing;

namespace Galdelin.Kiosk.Tests.Api;

/// <summary>
/// The encashment check as the service menu mails it (EncashmentManager.GetEncashmentCheckForEmail):
/// the rendered receipt markup turned into HTML, its barcode and QR code as images of their own.
/// </summary>
public class EncashmentCheckTests
{
    private const string Check = "<check type=\"text\">\n" +
                                 "<b><font align=\"center\">Квитанцiя #  42</font></b>\n" +
                                 "<b>Iнкасатор: </b>Іван (ivan)\n" +
                                 "<barcode>16</barcode>\n" +
                                 "<qrcode>CASSETTE-16</qrcode>\n" +
                                 "</check>";

    private static string Decode(string dataUri)
    {
        using var bitmap = SKBitmap.Decode(Convert.FromBase64String(dataUri["data:image/png;base64,".Length..]));
        var pixels = bitmap.Pixels.SelectMany(p => new[] { p.Red, p.Green, p.Blue }).ToArray();
        var source = new RGBLuminanceSource(pixels, bitmap.Width, bitmap.Height, RGBLuminanceSource.BitmapFormat.RGB24);
        return new BarcodeReaderGeneric { Options = { TryHarder = true } }.Decode(source)?.Text;
    }

    [Fact]
    public void Check_becomes_html_with_its_barcode_and_qr_code_embedded_or_linked()
    {
        string html = EncashmentCheckToHtmlConverter.ToHtml(Check, embedImages: true);

        Assert.Contains("<b><p>Квитанцiя&nbsp;#&nbsp;&nbsp;42", html);
        Assert.Contains("Іван&nbsp;(ivan)", html);
        var images = Regex.Matches(html, "<img src=\"(data:image/png;base64,[^\"]+)\"").Select(m => m.Groups[1].Value).ToList();
        Assert.Equal(new[] { "16", "CASSETTE-16" }, images.Select(Decode));

        string linked = EncashmentCheckToHtmlConverter.ToHtml(Check);
        Assert.Contains("barcode.ashx?code=Code128&data=16", linked);
        Assert.DoesNotContain("data:image", linked);
    }
}
