/*
 * Raises TimeChanged when the system clock is set: once a second it compares the wall clock with
 * the monotonic time elapsed since the last check, and a difference of more than two seconds, in
 * either direction, counts as a change of the clock.
 */
using System.Diagnostics;

namespace Galdelin.Kiosk.Interfaces.DBus.Notifiers;

public sealed class TimeChangeNotifier : ITimeChangeNotifier, IDisposable
{
    private static readonly TimeSpan Tolerance = TimeSpan.FromSeconds(2);

    private readonly Func<DateTime> _utcNow;
    private readonly Func<TimeSpan> _elapsed;
    private readonly Timer _timer;
    private readonly object _locker = new();
    private DateTime _lastUtc;
    private TimeSpan _lastElapsed;

    public event EventHandler TimeChanged;

    public TimeChangeNotifier()
        : this(() => DateTime.UtcNow, Stopwatch.StartNew(), TimeSpan.FromSeconds(1))
    {
    }

    private TimeChangeNotifier(Func<DateTime> utcNow, Stopwatch stopwatch, TimeSpan period)
        : this(utcNow, () => stopwatch.Elapsed, period)
    {
    }

    /// <summary>
    /// Takes the clocks it compares, so that a change of the wall clock can be simulated.
    /// </summary>
    internal TimeChangeNotifier(Func<DateTime> utcNow, Func<TimeSpan> elapsed, TimeSpan period)
    {
        _utcNow = utcNow;
        _elapsed = elapsed;
        _lastUtc = utcNow();
        _lastElapsed = elapsed();
        _timer = new Timer(_ => Check(), null, period, period);
    }

    internal void Check()
    {
        bool changed;
        lock (_locker)
        {
            DateTime utc = _utcNow();
            TimeSpan elapsed = _elapsed();
            TimeSpan drift = (utc - _lastUtc) - (elapsed - _lastElapsed);
            _lastUtc = utc;
            _lastElapsed = elapsed;
            changed = drift.Duration() > Tolerance;
        }

        if (changed)
            TimeChanged?.Invoke(this, EventArgs.Empty);
    }

    public void Dispose() => _timer.Dispose();
}
