/*
 * An alarm for a wall-clock moment that may lie hours or days ahead: StartAsync arms it for
 * AlarmTime, and once the local clock reaches that moment every ElapsedAsync handler is awaited in
 * turn, once. The clock is checked on a short period instead of one long wait, so a clock that is
 * set or a machine that slept does not shift the alarm. Arming again (a handler may do so) replaces
 * the pending alarm; DisposeAsync cancels it.
 */
namespace Galdelin.Kiosk.Utilities.Common.Timers;

public class LongTimerPeriodic : IAsyncDisposable
{
    private static readonly Serilog.ILogger Logger = Serilog.Log.ForContext(typeof(LongTimerPeriodic));
    private static readonly TimeSpan CheckPeriod = TimeSpan.FromSeconds(1);

    private CancellationTokenSource? _cts;

    public DateTime AlarmTime { get; set; }

    public event Func<Task>? ElapsedAsync;

    public Task StartAsync()
    {
        var cts = new CancellationTokenSource();
        Interlocked.Exchange(ref _cts, cts)?.Cancel();
        _ = WaitForAlarmAsync(AlarmTime, cts.Token);
        return Task.CompletedTask;
    }

    private async Task WaitForAlarmAsync(DateTime alarmTime, CancellationToken token)
    {
        using var timer = new PeriodicTimer(CheckPeriod);
        try
        {
            while (DateTime.Now < alarmTime)
                await timer.WaitForNextTickAsync(token);
        }
        catch (OperationCanceledException)
        {
            return;
        }

        foreach (Func<Task> handler in ElapsedAsync?.GetInvocationList().Cast<Func<Task>>() ?? [])
        {
            try
            {
                await handler();
            }
            catch (Exception e)
            {
                Logger.Error(e, "LongTimerPeriodic handler failed");
            }
        }
    }

    public ValueTask DisposeAsync()
    {
        Interlocked.Exchange(ref _cts, null)?.Cancel();
        return ValueTask.CompletedTask;
    }
}
