using System.Collections.Specialized;
using System.Reflection;
using System.Text.RegularExpressions;
using Galdelin.Kiosk.Data.Handlers.Requests.Payments;
using Galdelin.Kiosk.Data.Model.Payments;
using Galdelin.Kiosk.Interfaces.Providers;
using Galdelin.Kiosk.Processing.Encashment;
using Galdelin.Kiosk.Utilities.Common.DI;
using Interfaces.Certificates;
using MediatR;
using PaymentModules.Encashment.Providers;
using PrintersManager;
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

    /// <summary>
    /// The kiosk as the default check provider asks it: the mediator answers the cassette asked
    /// for, without notes; no terminal id and no kiosk properties.
    /// </summary>
    public class CassetteKiosk : DispatchProxy
    {
        protected override object Invoke(MethodInfo method, object[] args) =>
            args.FirstOrDefault() is GetCassetteById get ? Task.FromResult(new Cassette { Id = get.Id, Bills = [] }) : null;
    }

    [Fact]
    public void Check_of_cassette_100_carries_its_id_in_base_36_in_its_barcode()
    {
        // The default provider's check rendered as the mail's (GetEncashmentCheckForEmail): 100 is
        // 2×36 + 28, "2S" in base 36.
        var provider = new DefaultEncashmentCheckProvider(DispatchProxy.Create<ITerminalIdAccessor, CassetteKiosk>(),
            DispatchProxy.Create<IMediator, CassetteKiosk>(), DispatchProxy.Create<IKioskPropertyProvider, CassetteKiosk>());
        var check = provider.Create(new StringDictionary { { "cassette_id", "100" }, { "user_name", "Іван" }, { "user_login", "ivan" } });
        // The check printer reads the program's settings through DependencyManager, where an earlier
        // test's host may have left its disposed provider: the printer is made without one.
        var programs = DependencyManager.ServiceProvider;
        DependencyManager.ServiceProvider = null;
        XmlCheckPrint print;
        try
        {
            print = new XmlCheckPrint();
        }
        finally
        {
            DependencyManager.ServiceProvider = programs;
        }
        print.PrintCheck(null, check.Template, check.Parameters, true);

        string html = EncashmentCheckToHtmlConverter.ToHtml(print.Text, embedImages: true);

        var barcode = Regex.Match(html, "<img src=\"(data:image/png;base64,[^\"]+)\"").Groups[1].Value;
        Assert.Equal("2S", Decode(barcode));
    }
}
