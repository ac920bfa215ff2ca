using System.Collections.Specialized;
using System.Diagnostics;
using Galdelin.Kiosk.App;
using Galdelin.Kiosk.Devices.Printers.Printers.CrossPlatform.Windows;
using Garvifen.BusinessObjects.Printers;
using Interfaces.Printers;
using Interfaces.Printers.Enum;
using SettingsConfig;
using SkiaSharp;
using ZXing;

namespace Galdelin.Kiosk.Tests.Printers;

/// <summary>
/// A receipt printer installed in CUPS (a printers setting of type WindowsPrinter named after the
/// queue) as the program's registered printer factory and receipt printer drive it on Linux: the
/// receipt with its QR code and barcode reaches the cups-pdf queue "PDF" (.ci/run) through lp, and
/// a queue that is missing or disabled is seen through lpstat, at the search and when the state is
/// read again. The printers are made on a pool thread, as in ReceiptPrinterTests.
/// </summary>
[Collection("Settings")]
public class CupsReceiptTests
{
    private static string Receipt(string number) =>
        $"<check><font align=\"center\">Receipt {number}</font>\nMobile top-up\n<b>Sum: 100.00</b>\nCommission: 2.00\n<qrcode>{number}</qrcode>\n<barcode>{number}</barcode>\n</check>";

    private static readonly string PdfFolder = Path.Combine(Environment.GetEnvironmentVariable("HOME") ?? "/root", "PDF");

    [Fact]
    public Task A_receipt_comes_out_of_the_CUPS_queue_as_a_PDF_with_its_text_QR_code_and_barcode() => Task.Run(async () =>
    {
        string number = Random.Shared.NextInt64(100_000_000, 999_999_999).ToString();
        DateTime before = DateTime.Now.AddSeconds(-2);
        (WebApplication app, List<IPrinter> found) = Search("PDF");
        try
        {
            Assert.Equal(PrinterState.Ready, Assert.Single(found).PrinterState);
            app.Services.GetRequiredService<ICheckPrint>().PrintCheck(found, Receipt(number), new StringDictionary(), fullCutt: true);

            // The job's document, the file the printer handed to lp, holds the receipt's text, and
            // its QR code and barcode, drawn by SkiaSharp, read back as the receipt's number.
            string document = Directory.GetFiles(Path.GetTempPath(), "receipt-*.pdf").Where(f => File.GetLastWriteTime(f) >= before)
                .Single(f => Run("pdftotext", "-layout", f, "-").Contains("Receipt " + number));
            string text = Run("pdftotext", "-layout", document, "-");
            Assert.Contains("Mobile top-up", text);
            Assert.Contains("Sum: 100.00", text);
            Assert.Contains("Commission: 2.00", text);
            Assert.Equal([(BarcodeFormat.CODE_128, number), (BarcodeFormat.QR_CODE, number)], Codes(document));

            // cups-pdf writes the job, titled after the document, into the PDF folder of the user
            // who printed it, through ghostscript, which keeps the glyphs but not their text, and
            // turns the page: its QR code reads back as the receipt's number.
            List<(BarcodeFormat, string)> codes = [];
            for (int i = 0; i < 120 && !codes.Contains((BarcodeFormat.QR_CODE, number)); i++)
            {
                await Task.Delay(500);
                string pdf = Directory.Exists(PdfFolder) ? Directory.GetFiles(PdfFolder, Path.GetFileName(document) + "*").FirstOrDefault() : null;
                codes = pdf == null ? [] : Codes(pdf);
            }
            Assert.Contains((BarcodeFormat.QR_CODE, number), codes);
        }
        finally
        {
            await app.DisposeAsync();
        }
    });

    [Fact]
    public Task A_missing_queue_is_not_found_and_a_disabled_one_is_in_error_takes_no_receipt_and_is_read_again() => Task.Run(async () =>
    {
        // A queue of the test's own, added without -E: CUPS keeps it disabled.
        string disabled = "KioskOff" + Guid.NewGuid().ToString("N")[..8];
        int pollers = await Pollers(_ => true);
        Run("lpadmin", "-p", disabled, "-v", "cups-pdf:/", "-m", "lsb/usr/cups-pdf/CUPS-PDF_noopt.ppd");
        try
        {
            (WebApplication app, List<IPrinter> found) = Search("NoSuchQueue", "PDF", disabled);
            Assert.Equal(["PDF", disabled], found.Select(p => ((WindowsPrinter)p).PrinterName));

            Assert.Equal((PrinterState.Ready, true), (found[0].PrinterState, found[0].Identify()));
            Assert.Equal((PrinterState.Error, ErrorType.ComunicationFailure, false), (found[1].PrinterState, found[1].ErrorType, found[1].Identify()));
            var refused = Assert.Throws<InvalidOperationException>(() =>
                app.Services.GetRequiredService<ICheckPrint>().PrintCheck([found[1]], Receipt("1"), new StringDictionary(), fullCutt: true));
            Assert.Contains("Error", refused.Message);

            // Read again (the status thread's check), the state follows the queue both ways.
            var printer = (WindowsPrinter)found[1];
            Run("cupsenable", disabled);
            Assert.Equal((true, PrinterState.Ready, true), (printer.CheckPrinter(), printer.PrinterState, printer.Identify()));
            Run("cupsdisable", disabled);
            Assert.Equal((false, PrinterState.Error, false), (printer.CheckPrinter(), printer.PrinterState, printer.Identify()));

            // Init starts a printer's status thread (named after the class), as the Ready report
            // above did for the second one; closing ends them.
            found[0].Init();
            Assert.Equal(pollers + 2, await Pollers(n => n == pollers + 2));
            found.ForEach(p => p.Close());
            Assert.Equal(pollers, await Pollers(n => n == pollers));
            await app.DisposeAsync();
        }
        finally
        {
            Run("lpadmin", "-x", disabled);
        }
    });

    /// <summary>The status threads of installed printers in this process, once done or after 10 s
    /// (a thread that ends between the listing and the read of its name is none of them).</summary>
    private static async Task<int> Pollers(Func<int, bool> done)
    {
        int Count() => Directory.GetDirectories("/proc/self/task").Count(task => Name(task) == nameof(WindowsPrinter));
        static string? Name(string task)
        {
            try { return File.ReadAllText(Path.Combine(task, "comm")).Trim(); }
            catch (IOException) { return null; }
        }
        for (int i = 0; i < 100 && !done(Count()); i++)
            await Task.Delay(100);
        return Count();
    }

    /// <summary>The Code 128 barcode and the QR code on a PDF's first page, those found.</summary>
    private static List<(BarcodeFormat, string)> Codes(string pdf)
    {
        string png = Path.Combine(TestPaths.NewRoot(), "page");
        Run("pdftoppm", "-r", "200", "-png", "-singlefile", pdf, png);
        using var page = SKBitmap.Decode(png + ".png");
        if (page == null)
            return [];
        var pixels = page.Pixels.SelectMany(p => new[] { p.Red, p.Green, p.Blue }).ToArray();
        var source = new RGBLuminanceSource(pixels, page.Width, page.Height, RGBLuminanceSource.BitmapFormat.RGB24);
        return new[] { BarcodeFormat.CODE_128, BarcodeFormat.QR_CODE }
            .Select(format => new BarcodeReaderGeneric { Options = { TryHarder = true, PossibleFormats = [format] } }.Decode(source))
            .Where(code => code != null).Select(code => (code.BarcodeFormat, code.Text)).ToList();
    }

    /// <summary>The program's printers: these CUPS queues.</summary>
    private static void UseQueues(WebApplication app, params string[] queues)
    {
        var printers = app.Services.GetRequiredService<SettingsManager>().Settings.PrintersSettings.Printers;
        printers.Clear();
        foreach (string queue in queues)
            printers.Add(new PrinterTypeSettings { Type = nameof(PrinterType.WindowsPrinter), Name = queue, CharSize = 12 });
    }

    /// <summary>The program with these CUPS queues as its printers, and what its factory found.</summary>
    private static (WebApplication, List<IPrinter>) Search(params string[] queues)
    {
        WebApplication app = Program.BuildApp(TestPaths.Args(TestPaths.NewRoot(), TestPaths.FreeUrl()));
        UseQueues(app, queues);
        return (app, app.Services.GetRequiredService<IPrinterFactory>().SearchPrinters().ToList());
    }

    private static string Run(string command, params string[] arguments)
    {
        var start = new ProcessStartInfo(command) { RedirectStandardOutput = true };
        arguments.ToList().ForEach(start.ArgumentList.Add);
        using var process = Process.Start(start);
        string output = process.StandardOutput.ReadToEnd();
        Assert.True(process.WaitForExit(30_000), $"{command} did not end within 30 s");
        return output;
    }
}
