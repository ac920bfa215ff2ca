/*
 * Three test classes. UtilityJobsTests lists serial ports from a scripted dmesg placed first on
 * PATH, and sets resolutions on its own Xvfb server. CollectionBarcodeTests and
 * PageWaiterStartTests use the started kiosk of the shared database host. PATH, DISPLAY, the
 * pinned port and reserved ports are process-wide, so every change is undone in a finally block.
 */
using System.Diagnostics;
using Galdelin.Kiosk.App;
using Galdelin.Kiosk.BarCodeDesigner;
using Galdelin.Kiosk.Common.Interfaces.Waiters;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Handlers.Objects.Requests.Kiosks;
using Galdelin.Kiosk.Tests.Database;
using Galdelin.Kiosk.Utilities;
using Galdelin.Kiosk.Utilities.DisplayHelpers;
using Interfaces.UI;
using Utilities;
using Model = Galdelin.Kiosk.Data.Model.Payments;

namespace Galdelin.Kiosk.Tests.Utilities;

/// <summary>011's port list, 041's collection barcode and 014's screen resolution.</summary>
public class UtilityJobsTests
{
    [Fact]
    public void Serial_ports_are_the_ttyS_ports_of_the_kernel_log_less_the_reserved_or_the_pinned_one()
    {
        // The kernel log as dmesg gives it, from a dmesg of this test's own, first on PATH.
        string bin = TestPaths.NewRoot();
        // The script prints ttyS1 before ttyS0, mentions ttyS0 twice and also mentions ttyUSB0.
        // The expected list shows that only ttyS names are taken, each once, in order.
        File.WriteAllText(Path.Combine(bin, "dmesg"), """
            #!/bin/sh
            echo '[    0.4] 00:04: ttyS1 at I/O 0x2f8 (irq = 3, base_baud = 115200) is a 16550A'
            echo '[    0.4] 00:03: ttyS0 at I/O 0x3f8 (irq = 4, base_baud = 115200) is a 16550A'
            echo '[    2.1] usb 1-2: pl2303 converter now attached to ttyUSB0'
            echo '[    3.0] printk: console [ttyS0] enabled'
            """);
        // Without the execute bit, the PATH lookup would skip this script and run the system
        // dmesg.
        File.SetUnixFileMode(Path.Combine(bin, "dmesg"), UnixFileMode.UserRead | UnixFileMode.UserExecute);
        string path = Environment.GetEnvironmentVariable("PATH");
        // Putting the folder first on PATH shadows the system dmesg.
        Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
        // No pinned port: the validators' tests pin their stand-in's port in this process.
        SerialPortManager.FixedComPort = null;
        try
        {
            Assert.Equal(["/dev/ttyS0", "/dev/ttyS1"], SerialPortManager.AvaliablePorts);
            Assert.True(SerialPortManager.ReservePort("/dev/ttyS0"));
            try
            {
                // A reserved port is dropped from the list.
                Assert.Equal(["/dev/ttyS1"], SerialPortManager.AvaliablePorts);
                SerialPortManager.FixedComPort = "/dev/ttyUSB0";
                // A pinned port replaces the whole list, even though it is not a ttyS port.
                Assert.Equal(["/dev/ttyUSB0"], SerialPortManager.AvaliablePorts);
                SerialPortManager.FixedComPort = "NullPort";
                // Pinning "NullPort" gives the same list as no pin.
                Assert.Equal(["/dev/ttyS1"], SerialPortManager.AvaliablePorts);
            }
            finally
            {
                // Clears the pin and the reservation so later tests in the process see neither.
                SerialPortManager.FixedComPort = null;
                SerialPortManager.ReleasePort("/dev/ttyS0");
            }
        }
        finally
        {
            Environment.SetEnvironmentVariable("PATH", path);
        }
    }

    [Fact]
    public async Task Screen_resolution_is_set_from_an_existing_mode_or_a_cvt_modeline_and_a_bad_output_name_is_refused()
    {
        // Picks the first display number from 90 to 149 that has neither a lock file nor a socket,
        // so it does not collide with a running X server.
        int display = Enumerable.Range(90, 60).First(n => !File.Exists($"/tmp/.X{n}-lock") && !File.Exists($"/tmp/.X11-unix/X{n}"));
        // -noreset: a mode added by one xrandr stays for the next one.
        using var xvfb = Process.Start("Xvfb", $":{display} -screen 0 1920x1200x24 -noreset -nolisten tcp");
        string previous = Environment.GetEnvironmentVariable("DISPLAY");
        Environment.SetEnvironmentVariable("DISPLAY", $":{display}");
        try
        {
            // Waits up to about 5 s for the server's socket before xrandr is used.
            for (int i = 0; i < 50 && !File.Exists($"/tmp/.X11-unix/X{display}"); i++)
                await Task.Delay(100);
            // The app is built after DISPLAY is set, so its xrandr commands go to this Xvfb
            // server.
            await using WebApplication app = Program.BuildApp(TestPaths.Args(TestPaths.NewRoot(), TestPaths.FreeUrl()));
            var screen = app.Services.GetRequiredService<IDisplay>();
            // The first line of "xrandr --query" holds the screen's current size.
            async Task<string> Current() => (await CmdCommand.RunCmdCommandAsync("xrandr --query")).StdOut.Split('\n')[0];

            await screen.SetDisplayResolutionAsync(1280, 1024);
            Assert.Contains("current 1280 x 1024", await Current());
            await screen.SetDisplayResolutionAsync(1600, 900, deviceName: "screen");
            Assert.Contains("current 1600 x 900", await Current());
            // Back to a mode the output already has: no modeline is made.
            await screen.SetDisplayResolutionAsync(1920, 1200);
            Assert.Contains("current 1920 x 1200", await Current());

            await screen.SetDisplayResolutionAsync(1280, 1024, deviceName: "screen;reboot");
            await screen.SetDisplayResolutionAsync(1280, 0);
            Assert.Contains("current 1920 x 1200", await Current());
        }
        finally
        {
            Environment.SetEnvironmentVariable("DISPLAY", previous);
            xvfb.Kill();
            xvfb.WaitForExit();
            // Deleting the lock file and socket lets a later run pick this display number again.
            File.Delete($"/tmp/.X{display}-lock");
            File.Delete($"/tmp/.X11-unix/X{display}");
        }
    }
}

/// <summary>041's collection barcode, as the started kiosk's encashment check (025) is given it.</summary>
[Collection(DatabaseCollection.Name)]
public class CollectionBarcodeTests(DatabaseHost host) : IClassFixture<DatabaseHost>
{
    [Fact]
    public async Task Barcode_carries_the_kiosk_codes_the_cassette_its_close_time_and_its_bills_by_denomination()
    {
        var designer = host.App.Services.GetRequiredService<IBarCodeDesigner>();
        Model.Bill Bills(decimal denomination, int count) => new() { Denomination = denomination, BillsCount = count };
        var closed = new Model.Cassette
        {
            Id = 16,
            CloseDate = new DateTime(2025, 1, 2, 10, 30, 0, DateTimeKind.Local),
            Bills = [Bills(100, 3), Bills(50, 2), Bills(100, 3)],
        };

        // Before the server has sent the kiosk's bank and terminal codes their fields stay empty.
        Assert.Equal("ATM02.;;17;;980:0:", designer.MakeBarCode(new Model.Cassette { Id = 17, Bills = [] }));

        // The codes are stored as kiosk properties through the mediator, and the designer reads
        // them when it builds the next barcode.
        await host.Mediator.Send(new UpdateKioskProperty(KioskPropertyKeys.BankIdentifier, "305299"));
        await host.Mediator.Send(new UpdateKioskProperty(KioskPropertyKeys.AtmIdentifier, "TK000042"));
        // The close time appears as local time without an offset, and the bills are listed by
        // ascending denomination and joined with '#'.
        Assert.Equal("ATM02.305299;TK000042;16;2025-01-02T10:30:00;980:40000:50-2#100-3", designer.MakeBarCode(closed));
    }
}

/// <summary>014's page waiter, as the started kiosk's remote commands wait with it for the start page.</summary>
[Collection(DatabaseCollection.Name)]
public class PageWaiterStartTests(DatabaseHost host) : IClassFixture<DatabaseHost>
{
    [Fact]
    public async Task Page_waiter_returns_once_the_kiosk_is_back_on_the_start_page_or_at_its_timeout()
    {
        var ui = host.App.Services.GetRequiredService<IUIManager>();
        var router = host.App.Services.GetRequiredService<Galdelin.Kiosk.Controls.IRouterContext>();
        var waiter = host.App.Services.GetRequiredService<IDefaultPageWaiter>();

        // Navigating to the encashment page takes the kiosk off the start page, so the waiter has
        // something to wait for.
        router.Navigate("ServiceMenu/Encashment");
        Assert.False(ui.IsStartOrDefaultPage);
        Task wait = waiter.WaitAsync(TimeSpan.FromSeconds(30), pollingInterval: 1);
        await Task.Delay(300);
        // After 300 ms the wait is still pending, because the kiosk has not returned.
        Assert.False(wait.IsCompleted);
        // Back on the start page, as the router takes the kiosk there.
        router.Navigate(host.App.Services.GetRequiredService<Galdelin.Kiosk.App.BlazorApp.Providers.Interfaces.IPageProvider>().StartPage);
        // Returning to the start page ends the wait well within 3 s.
        await wait.WaitAsync(TimeSpan.FromSeconds(3));

        router.Navigate("ServiceMenu/Encashment");
        var clock = Stopwatch.StartNew();
        // The kiosk stays off the start page, so the wait ends without an exception at its 1.5 s
        // timeout. The elapsed time must be 1400 to 4000 ms.
        await waiter.WaitAsync(TimeSpan.FromMilliseconds(1500), pollingInterval: 1).WaitAsync(TimeSpan.FromSeconds(5));
        Assert.InRange(clock.ElapsedMilliseconds, 1400, 4000);
    }
}
