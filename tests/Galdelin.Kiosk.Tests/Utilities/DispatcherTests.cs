using System.Diagnostics;
using System.Reflection;
using Galdelin.Kiosk.App;
using Galdelin.Kiosk.Common.Interfaces.Providers;
using Galdelin.Kiosk.Interfaces.UI;
using Galdelin.Kiosk.Ipc.Interfaces;
using Galdelin.Kiosk.Utilities;
using Garvifen.BusinessObjects.PR;
using Utilities;

namespace Galdelin.Kiosk.Tests.Utilities;

/// <summary>
/// The kiosk's ordered exit as the start joins it: the dispatcher waits for a payment in progress,
/// has the window close, the window's close stops the host through the shutdown coordinator, and
/// after that the start carries out the exit reason. The dispatcher keeps its first exit reason for
/// the whole process, so this is the only test that asks it for an exit.
/// </summary>
[Collection("Utilities host")]
public class DispatcherTests
{
    /// <summary>The window (the shell's Photino window): closing it runs the start's shutdown action.</summary>
    public class ClosingWindow : DispatchProxy
    {
        public static Func<Task> OnShutdown;

        protected override object Invoke(MethodInfo method, object[] args)
        {
            if (method.Name == nameof(IWindowManager.TriggerShutdownUi))
                _ = Task.Run(OnShutdown);
            return null;
        }
    }

    [Fact]
    public async Task Power_off_waits_for_the_payment_closes_the_window_stops_the_host_and_powers_off_once()
    {
        WebApplication app = Program.BuildApp(TestPaths.Args(TestPaths.NewRoot(), TestPaths.FreeUrl()), DispatchProxy.Create<IWindowManager, ClosingWindow>);
        ClosingWindow.OnShutdown = () => app.Services.GetRequiredService<IAppShutdownCoordinator>().ExecuteStopAsync(() => app.StopAsync());
        await app.StartAsync();
        var stopped = new TaskCompletionSource();
        app.Lifetime.ApplicationStopped.Register(stopped.SetResult);
        int before = StandIns.Lines().Length;

        // The payments receiver mirrors each of its state changes here (its start may still be
        // changing states): the payment stays in progress for 2 s, then ends.
        var busyUntil = DateTime.UtcNow.AddSeconds(2);
        _ = Task.Run(async () =>
        {
            while (DateTime.UtcNow < busyUntil)
            {
                PaymentProcessing.PaymentReceiverState = PrState.PR_BUSY;
                await Task.Delay(5);
            }
            PaymentProcessing.PaymentReceiverState = PrState.PrStateIdle;
        });
        await Task.Delay(10);
        var clock = Stopwatch.StartNew();
        ApplicationController.ShutdownOS();
        Assert.InRange(clock.ElapsedMilliseconds, 1900, 10000);
        // A later request (the watchdog's restart over the pipe) is ignored: the first reason stands.
        Assert.Equal("restart_ok", await app.Services.GetRequiredService<IKioskCommands>().RestartAsync("Update"));
        await stopped.Task.WaitAsync(TimeSpan.FromSeconds(10));

        var console = new StringWriter();
        TextWriter output = Console.Out;
        Console.SetOut(console);
        try
        {
            DispatcherController.OnApplicationStopped();
        }
        finally
        {
            Console.SetOut(output);
        }
        Assert.Equal(["sudo -n systemctl poweroff -f"], StandIns.Lines().Skip(before));
        Assert.Contains("Electron: app.shut_down", console.ToString());
    }
}
