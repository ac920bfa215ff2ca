/*
 * Tests the installed-printer provider and the print-queue cleaner, as the program registers them,
 * against a running CUPS scheduler, using the cupsenable and cupsdisable tools to control the
 * "PDF" queue. The first test lists and looks up queues, then disables the queue so printed jobs
 * wait there to be listed and cancelled. The second points CUPS_SERVER at a socket where no
 * scheduler listens and expects an empty job list. Each test restores what it changed in a finally
 * block.
 */
using System.Diagnostics;
using Galdelin.Kiosk.App;
using Galdelin.Kiosk.Interfaces.Printers;
using Interfaces.Printers;
using PrintersManager.Printers.Other;

namespace Galdelin.Kiosk.Tests.Printers;

/// <summary>
/// The Linux printer side over a real CUPS with the cups-pdf queue "PDF" (.ci/run starts both):
/// the installed-printer list and the queue cleaner as the program registers them.
/// </summary>
public class CupsPrinterTests
{
    [Fact]
    public async Task Installed_queues_are_listed_and_a_held_queue_s_jobs_are_listed_and_cancelled()
    {
        WebApplication app = Program.BuildApp(TestPaths.Args(TestPaths.NewRoot(), TestPaths.FreeUrl()));
        var installed = app.Services.GetRequiredService<IInstalledPrinterProvider>();
        var cleaner = app.Services.GetRequiredService<IPrintQueueCleaner>();
        Assert.Contains(installed.AvailablePrinters, p => p.Name == "PDF");
        // A name with surrounding spaces still finds the queue and yields its bare name.
        Assert.Equal("PDF", InstalledPrinter.GetPrinter(" PDF ").Name);
        Assert.Null(InstalledPrinter.GetPrinter("NoSuchQueue"));

        // A disabled queue holds its jobs, so they stay listable. The finally block re-enables it
        // even when an assertion fails.
        Run("cupsdisable", "PDF");
        try
        {
            string receipt = Path.Combine(TestPaths.NewRoot(), "receipt.txt");
            File.WriteAllText(receipt, "Receipt 1\nReceipt 2\n");
            InstalledPrinter.Print("PDF", receipt);
            InstalledPrinter.Print("PDF", receipt);
            // Jobs reach the scheduler asynchronously, so this polls for up to about 15 s (60 ×
            // 250 ms). Job ids here start with the queue name and a dash.
            var jobs = await WaitFor(() => cleaner.ListJobsAsync(), j => j.Count(id => id.StartsWith("PDF-")) >= 2);
            Assert.True(jobs.Count(id => id.StartsWith("PDF-")) >= 2, string.Join(",", jobs));

            // Cancelling on an unknown queue must leave every listed job in place.
            await cleaner.CancelAllForPrinterAsync("NoSuchQueue");
            Assert.Equal(jobs.Count(), (await cleaner.ListJobsAsync()).Count());

            await cleaner.CancelAllForPrinterAsync("PDF");
            Assert.DoesNotContain(await cleaner.ListJobsAsync(), id => id.StartsWith("PDF-"));
        }
        finally
        {
            Run("cupsenable", "PDF");
        }
    }

    [Fact]
    public async Task An_lpstat_error_lists_no_job()
    {
        WebApplication app = Program.BuildApp(TestPaths.Args(TestPaths.NewRoot(), TestPaths.FreeUrl()));
        var cleaner = app.Services.GetRequiredService<IPrintQueueCleaner>();
        // Saved (possibly null) so the finally block can put it back for other tests.
        string server = Environment.GetEnvironmentVariable("CUPS_SERVER");
        // No scheduler answers there, so lpstat writes only its error, to stderr.
        Environment.SetEnvironmentVariable("CUPS_SERVER", Path.Combine(TestPaths.NewRoot(), "cups.sock"));
        try
        {
            Assert.Empty(await cleaner.ListJobsAsync());
        }
        finally
        {
            Environment.SetEnvironmentVariable("CUPS_SERVER", server);
        }
    }

    /// <summary>
    /// Reads once, then rereads every 250 ms up to 60 times while done is false. It returns the
    /// last value either way, so callers assert the condition themselves.
    /// </summary>
    private static async Task<T> WaitFor<T>(Func<Task<T>> read, Func<T, bool> done)
    {
        T value = await read();
        for (int i = 0; i < 60 && !done(value); i++)
        {
            await Task.Delay(250);
            value = await read();
        }
        return value;
    }

    /// <summary>
    /// Waits for the tool to exit but does not check its exit code.
    /// </summary>
    private static void Run(string command, string argument)
    {
        using var process = Process.Start(command, argument);
        process.WaitForExit();
    }
}
