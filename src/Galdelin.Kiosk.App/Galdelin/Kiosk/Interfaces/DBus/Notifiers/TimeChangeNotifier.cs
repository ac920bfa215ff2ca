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

    private readonly Stopwatch _stopwatch = Stopwatch.StartNew();
    private readonly Timer _timer;
    private readonly object _locker = new();
    private DateTime _lastUtc = DateTime.UtcNow;
    private TimeSpan _lastElapsed;

    public event EventHandler TimeChanged;

    public TimeChangeNotifier()
    {
        _timer = new Timer(_ => Check(), null, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1));
    }

    private void Check()
    {
        bool changed;
        lock (_locker)
        {
            DateTime utc = DateTime.UtcNow;
            TimeSpan elapsed = _stopwatch.Elapsed;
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
