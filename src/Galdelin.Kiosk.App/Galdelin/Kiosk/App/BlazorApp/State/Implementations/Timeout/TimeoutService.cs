/*
 * Runs a restartable countdown on a background loop that checks once a second, raising OnStart,
 * then OnHalfTimeout once at the midpoint, then OnTimeout, or OnStop when stopped by hand. Elapsed
 * time is the current run since _startTime plus time banked before a pause, so Pause and Resume
 * carry progress over. User activity from the tracker and system clock changes both call
 * StartInternal, which resets every counter and starts a fresh loop of the same length. Start must
 * be given a length at least once, since the stored length begins at zero.
 */
using Galdelin.Kiosk.App.BlazorApp.State.Interfaces.Timeout;
using Galdelin.Kiosk.App.BlazorApp.State.Interfaces.UserActivity;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Galdelin.Kiosk.Interfaces.DBus.Notifiers;
using Microsoft.Extensions.Logging;

namespace Galdelin.Kiosk.App.BlazorApp.State.Implementations.Timeout;

public class TimeoutService : ITimeoutService, IDisposable, Galdelin.Kiosk.Controls.ITimeoutContext
{
    protected readonly IUserActivityTracker UserActivityTracker;

    protected ILogger<TimeoutService> Logger { get; init; }
    protected ITimeChangeNotifier TimeChangeNotifier { get; init; }
    
    protected virtual bool UseActivityTracker { get; set; } = true;
    protected virtual bool UseActivityTrackerAfterStop { get; set; }
    
    public bool IsActive => _isStarted;

    /// <summary>
    /// Sets how fine the events are: a 10 second timeout fires on the first check at or after 10
    /// seconds, so slightly later than 10 seconds.
    /// </summary>
    private readonly TimeSpan _checkInterval = TimeSpan.FromSeconds(1);

    private TimeSpan _timeout;
    private DateTime _startTime;
    /// <summary>
    /// Time counted before the latest Pause, added to the current run, so a 60 second timer paused
    /// at 20 seconds and then resumed needs 40 more.
    /// </summary>
    private TimeSpan _elapsedBeforePause = TimeSpan.Zero;
    private bool _halfTriggered;
    private bool _isPaused;
    private bool _isStarted;
    
    private CancellationTokenSource _cts = new();
    private Task? _monitorTask;
    
    public TimeoutService(ILogger<TimeoutService> logger, IUserActivityTracker userActivityTracker, ITimeChangeNotifier timeChangeNotifier)
    {
        Logger = logger;
        UserActivityTracker = userActivityTracker;
        TimeChangeNotifier = timeChangeNotifier;

        UserActivityTracker.OnActivity += OnUserActivity;
        TimeChangeNotifier.TimeChanged += TimeChanged;
    }
    
    /// <summary>
    /// Always false while paused, even if the banked time already exceeds the timeout.
    /// </summary>
    public bool IsTimedOut => !_isPaused && (DateTime.UtcNow - _startTime + _elapsedBeforePause) > _timeout;

    public event Func<Task>? OnHalfTimeout;
    public event Func<Task>? OnTimeout;
    public event Func<Task>? OnStart;
    public event Func<Task>? OnStop;
    
    public void Start(int? timeout = null, bool useActivityTracker = true, bool useActivityTrackerAfterStop = false)
    {
        // With no argument the last length is reused, and Start() before any length was ever set
        // does nothing; Start(30) gives 30 seconds.
        if (!timeout.HasValue && _timeout.Equals(TimeSpan.Zero))
        {
            return;
        }
        
        var time = timeout.HasValue ? TimeSpan.FromSeconds(timeout.Value) : _timeout;
        
        Start(time, useActivityTracker, useActivityTrackerAfterStop);
    }
    
    public void Start(TimeSpan timeout, bool useActivityTracker = true, bool useActivityTrackerAfterStop = false)
    {
        UseActivityTrackerAfterStop  = useActivityTrackerAfterStop;

        StartInternal(timeout);
    }
    
    private void StartInternal(TimeSpan timeout)
    {
        // Resets everything, including the half flag and the banked pause time, so every restart
        // gives the full length again.
        _timeout = timeout;
        _startTime = DateTime.UtcNow;
        _elapsedBeforePause = TimeSpan.Zero;
        _isStarted = true;
        _halfTriggered = false;
        _isPaused = false;

        // The new run's source is current before the old run is cancelled, so the old loop, which
        // may wake at once, never takes itself for the current one and raises no OnStop.
        var previous = _cts;
        var cts = new CancellationTokenSource();
        _cts = cts;
        previous.Cancel();
        _monitorTask = Task.Run(async () =>
        {
            try
            {
                await TaskHelper.InvokeNullable(OnStart);
                
                var isElapsed = false;
                while (!cts.Token.IsCancellationRequested)
                {
                    try
                    {
                        await Task.Delay(_checkInterval, cts.Token);
                    }
                    catch (OperationCanceledException)
                    {
                        break;
                    }
                    
                    if (_isPaused)
                    {
                        continue;
                    }
                    
                    var elapsed = DateTime.UtcNow - _startTime + _elapsedBeforePause;

                    // Fires once per run: a 60 second timeout raises OnHalfTimeout on the first
                    // check at or after 30 seconds.
                    if (!_halfTriggered && elapsed >= _timeout / 2)
                    {
                        _halfTriggered = true;
                        await TaskHelper.InvokeNullable(OnHalfTimeout);
                    }

                    if (elapsed >= _timeout)
                    {
                        isElapsed = true;
                        
                        // Stop cancels before OnTimeout runs, so IsActive is already false inside
                        // the handler and the loop exits after it.
                        Stop();
                        
                        await TaskHelper.InvokeNullable(OnTimeout);
                    }
                }
                
                // Якщо була зупинка по таймауту зупинку OnStop викликати не треба
                if (isElapsed)
                {
                    return;
                }
                
                // Виклик тут тільки для зупинки вручну, зупинка по таймауту зробить вище
                if (cts.Token.IsCancellationRequested && ReferenceEquals(cts, _cts))
                {
                    await TaskHelper.InvokeNullable(OnStop);
                }
            }
            catch (Exception)
            {
            }
        }, cts.Token);
    }

    private void OnUserActivity(DateTime obj)
    {
        if (!UseActivityTracker)
        {
            return;
        }

        // && binds before ||, so activity restarts a running timer only before its midpoint; after
        // that, it restarts only when UseActivityTrackerAfterStop was set on Start. Each restart
        // keeps the current length.
        if (_isStarted && !_halfTriggered || UseActivityTrackerAfterStop)
        {
            StartInternal(_timeout);
        }
    }

    private void TimeChanged(object? sender, EventArgs e)
    {
        // Only a running timer is restarted, with its full length, because elapsed time is
        // measured against the clock that just changed.
        if (!_isStarted)
        {
            return;
        }

        Logger.LogInformation($"Перезапуск таймера 'Ви ще тут?' по причині зміни системного часу.");
        StartInternal(_timeout);
    }

    public void Pause()
    {
        if (_isPaused)
        {
            return;
        }

        // Clearing _isStarted keeps activity and clock changes from restarting a paused timer; the
        // loop keeps polling but skips its checks.
        _isStarted = false;
        _elapsedBeforePause += DateTime.UtcNow - _startTime;
        
        _isPaused = true;
    }

    public void Resume()
    {
        if (!_isPaused)
        {
            return;
        }
        
        // A new run starts from now, so only the banked time counts toward the timeout.
        _startTime = DateTime.UtcNow;
        _isStarted = true;
        _isPaused = false;
    }

    public void Reset()
    {
        Stop();
        
        // Uses the TimeSpan overload, so UseActivityTrackerAfterStop goes back to false.
        Start(_timeout);
    }

    public void Stop()
    {
        _isStarted = false;
        _cts.Cancel();
    }

    public void Dispose()
    {
        // Unsubscribes first, so no activity or clock event can restart the timer between Stop and
        // disposing the token source.
        UserActivityTracker.OnActivity -= OnUserActivity;
        TimeChangeNotifier.TimeChanged -= TimeChanged;

        Stop();
        _cts.Dispose();
    }
}
