using System.Collections.Specialized;
using System.Text;
using Galdelin.Kiosk.App;
using Garvifen.BusinessObjects.Printers;
using Interfaces.Printers;
using Interfaces.Printers.Enum;
using SettingsConfig;

namespace Galdelin.Kiosk.Tests.Printers;

/// <summary>
/// The printer manager as the program joins it: the configured printers are searched and opened by
/// the registered factory, and a receipt template is printed by the registered receipt printer on
/// the serial printer stand-in.
/// </summary>
[Collection("Settings")]
public class ReceiptPrinterTests
{
    private const string Receipt = "<check><font align=\"center\">%service%</font>\n<b>Sum: %sum%</b>\nCommission: %commission%\n<barcode>%number%</barcode>\n</check>";

    /// <summary>
    /// Each printer takes an AsyncOperation of the synchronization context it is made on, for its
    /// events, and never completes it. xunit waits for every operation started on its test context,
    /// so the printers are made on a pool thread, with no context, as the program's services make
    /// them.
    /// </summary>
    [Fact]
    public Task Configured_printers_are_found_opened_and_print_a_receipt() => Task.Run(FindOpenAndPrint);

    private static void FindOpenAndPrint()
    {
        string root = TestPaths.NewRoot();
        using var standIn = new SerialPrinterStandIn(root);
        WebApplication app = Program.BuildApp(TestPaths.Args(root, TestPaths.FreeUrl()));
        var printers = app.Services.GetRequiredService<SettingsManager>().Settings.PrintersSettings.Printers;
        printers.Clear();
        printers.Add(new PrinterTypeSettings { Type = nameof(PrinterType.NoPrinter) });
        printers.Add(new PrinterTypeSettings { Type = nameof(PrinterType.Epson), Port = "/dev/ttyNoSuchPrinter" });
        printers.Add(new PrinterTypeSettings { Type = nameof(PrinterType.Epson), Port = standIn.Port, CutAfterPrint = true });

        List<IPrinter> found = app.Services.GetRequiredService<IPrinterFactory>().SearchPrinters().ToList();
        IPrinter printer = Assert.Single(found);
        try
        {
            Assert.Equal(standIn.Port, printer.PortName);
            printer.Init();
            for (int i = 0; i < 50 && printer.PrinterState != PrinterState.Ready; i++)
            {
                Thread.Sleep(100);
            }
            Assert.Equal(PrinterState.Ready, printer.PrinterState);

            var parameters = new StringDictionary { ["service"] = "Mobile top-up", ["sum"] = "100.00", ["commission"] = "2.00", ["number"] = "123456" };
            app.Services.GetRequiredService<ICheckPrint>().PrintCheck(found, Receipt, parameters, fullCutt: true);
            string printed = Encoding.GetEncoding(1251).GetString(standIn.Printed());
            Assert.Contains("Mobile top-up", printed);
            Assert.Contains("Sum: 100.00", printed);
            Assert.Contains("Commission: 2.00", printed);
            Assert.Contains("123456", printed);
            string cut = Encoding.GetEncoding(1251).GetString(((PrintersManager.Printers.BasePrinter)printer).CuttCommand);
            Assert.Contains(cut, printed[printed.IndexOf("123456")..]);
        }
        finally
        {
            printer.Close();
        }
    }

    /// <summary>
    /// Seika (no status replies) on the serial printer stand-in: the settings' PrintAsImage (off)
    /// replaces the driver's own text-as-image, and its barcode goes as GS k, length, digits.
    /// </summary>
    [Fact]
    public Task Seika_prints_the_receipt_and_its_barcode() => Task.Run(() =>
    {
        string root = TestPaths.NewRoot();
        using var standIn = new SerialPrinterStandIn(root);
        (WebApplication app, List<IPrinter> found) = SeikaOn(root, standIn);
        IPrinter printer = Assert.Single(found);
        try
        {
            Assert.Equal(("Seika", "ipi 3-1120E", standIn.Port), (printer.ManufacturerName, printer.ModelName, printer.PortName));
            printer.Init();
            Assert.Equal(PrinterState.Ready, printer.PrinterState);

            var parameters = new StringDictionary { ["service"] = "Mobile top-up", ["sum"] = "100.00", ["commission"] = "2.00", ["number"] = "123456" };
            app.Services.GetRequiredService<ICheckPrint>().PrintCheck(found, Receipt, parameters, fullCutt: false);
            string printed = Encoding.Latin1.GetString(standIn.Printed());
            Assert.Contains("Mobile top-up\nSum: 100.00\nCommission: 2.00", printed);
            Assert.EndsWith("\u001dk\u0006123456\n", printed);
        }
        finally
        {
            printer.Close();
        }
    });

    /// <summary>
    /// A loop inside a loop: each prints its own count, so the outer body prints twice.
    /// </summary>
    [Fact]
    public Task A_loop_inside_a_loop_prints_the_outer_body_each_time() => Task.Run(() =>
    {
        string root = TestPaths.NewRoot();
        using var standIn = new SerialPrinterStandIn(root);
        (WebApplication app, List<IPrinter> found) = SeikaOn(root, standIn);
        IPrinter printer = Assert.Single(found);
        try
        {
            printer.Init();
            const string rows = "<check><for start_value=\"0\" end_value=\"%rows%\">Row<for start_value=\"0\" end_value=\"1\">Cell</for></for></check>";
            app.Services.GetRequiredService<ICheckPrint>().PrintCheck(found, rows, new StringDictionary { ["rows"] = "2" }, fullCutt: false);
            Assert.Contains("RowCellRowCell", Encoding.Latin1.GetString(standIn.Printed()));
        }
        finally
        {
            printer.Close();
        }
    });

    /// <summary>
    /// A raster image 10 pixels wide is padded to 16 by 16: 16 rows of two bytes each.
    /// </summary>
    [Fact]
    public void A_raster_image_gives_one_padded_row_of_bytes_per_row()
    {
        using var image = new SkiaSharp.SKBitmap(10, 10);
        Assert.Equal(32, PrintersManager.Helpers.PrinterHelpers.ImageToArray(image).Length);
    }

    /// <summary>
    /// A kiosk whose only printer is a Seika on the serial printer stand-in, and what its search finds.
    /// </summary>
    private static (WebApplication, List<IPrinter>) SeikaOn(string root, SerialPrinterStandIn standIn)
    {
        WebApplication app = Program.BuildApp(TestPaths.Args(root, TestPaths.FreeUrl()));
        var printers = app.Services.GetRequiredService<SettingsManager>().Settings.PrintersSettings.Printers;
        printers.Clear();
        printers.Add(new PrinterTypeSettings { Type = nameof(PrinterType.Seika), Port = standIn.Port });
        return (app, app.Services.GetRequiredService<IPrinterFactory>().SearchPrinters().ToList());
    }
}
