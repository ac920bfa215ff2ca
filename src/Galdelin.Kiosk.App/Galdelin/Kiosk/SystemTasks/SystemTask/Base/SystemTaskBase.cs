/*
 * Provides the common scheduling for system tasks. After Setup copies a setting, StartEventAsync
 * either fires at once when an Interval task is inside its window, or arms a dispatch timer. That
 * timer waits until the next BeginTime, or for Periodic tasks repeats every BeginTime. Firing an
 * Interval task also arms an end timer, which calls EventFinishedAsync and then StartEventAsync to
 * schedule the next window. Before each start the task waits for the start screen unless a
 * subclass opts out. A system time change re-arms the dispatch timer, Abort cancels both timers,
 * and Dispose also detaches from the notifier and cancels Token.
 */
using Galdelin.Kiosk.Common.Interfaces.Waiters;
using Galdelin.Kiosk.Interfaces.DBus.Notifiers;
using Microsoft.Extensions.Logging;
using Garvifen.BusinessObjects.SystemEvent;

namespace Galdelin.Kiosk.SystemTasks.SystemTask.Base;

public abstract class SystemTaskBase : IDisposable
{
	protected readonly ILogger<SystemTaskBase> Logger;
	private readonly ITimeChangeNotifier _notifier;
	protected readonly IDefaultPageWaiter DefaultPageWaiter;
	
	/// <summary>
	/// Each timer has its own source, so restarting one timer cancels only its own previous wait.
	/// </summary>
	private CancellationTokenSource _ctsDispatch;
	private CancellationTokenSource _ctsInterval;
	
	/// <summary>
	/// Lives as long as the object and is cancelled only in Dispose; subclasses receive its token
	/// as Token.
	/// </summary>
	private readonly CancellationTokenSource _cancellationTokenSource;
	protected readonly CancellationToken Token;

	public SystemEventStartType EventStartType { get; set; }
	public TimeSpan BeginTime { get; set; }
	public TimeSpan EndTime { get; set; }
	
	public bool IsEnabled { get; set; }

	protected bool IsInInterval
	{
		get
		{
			if (EventStartType != SystemEventStartType.Interval)
				return false;

			TimeSpan now = DateTime.Now.TimeOfDay;
			// Handles a window that crosses midnight. For 22:00–06:00, 23:00 matches the first
			// clause, 05:00 matches the second and 12:00 matches neither.
			if (BeginTime > EndTime)
				return BeginTime <= now && now < TimeSpan.FromHours(24) ||
				       TimeSpan.Zero <= now && now < EndTime;

			// EndTime is exclusive. When BeginTime equals EndTime, this returns false for every
			// time of day.
			return BeginTime <= now && now < EndTime;
		}
	}

	protected double DispatchTimerInterval
    {
        get
        {
            // For Periodic tasks, BeginTime is the repeat period rather than a time of day; for
            // example, 30 minutes means a run every 30 minutes.
            if (EventStartType == SystemEventStartType.Periodic)
                return BeginTime.TotalMilliseconds;

            TimeSpan now = DateTime.Now.TimeOfDay;
            
            // For example, BeginTime 03:00 and now 22:00 give 24h − 22h + 3h = 5 hours. When now
            // equals BeginTime exactly, the second branch gives a full day, not zero.
            return BeginTime > now ? (BeginTime - now).TotalMilliseconds : (TimeSpan.FromDays(1) - now + BeginTime).TotalMilliseconds;
        }
    }

    protected double IntervalTimerInterval
    {
        get
        {
            // Same-day window: for 09:00–17:00 entered at 10:00, the result is 7 hours.
            if (BeginTime < EndTime)
                return (EndTime - DateTime.Now.TimeOfDay).TotalMilliseconds;

            // Window crossing midnight: for 22:00–06:00 entered at 23:00, the result is 24h − 23h
            // + 6h = 7 hours. Entered after midnight, at 05:00, the result is 6h − 5h = 1 hour.
            TimeSpan now = DateTime.Now.TimeOfDay;
            return now < EndTime ? (EndTime - now).TotalMilliseconds : (TimeSpan.FromDays(1) - now + EndTime).TotalMilliseconds;
        }
    }
    
    protected SystemTaskBase(ITimeChangeNotifier notifier, ILogger<SystemTaskBase> logger, IDefaultPageWaiter defaultPageWaiter)
    {
	    Logger = logger;
	    _notifier = notifier;
	    DefaultPageWaiter = defaultPageWaiter;
        // Subscribed here and detached in Dispose.
        _notifier.TimeChanged += OnTimeChanged;
        
        _cancellationTokenSource = new CancellationTokenSource();
		Token = _cancellationTokenSource.Token;
    }

    private void OnTimeChanged(object sender, EventArgs e) 
    {
	    // Only the dispatch timer is re-armed; a running interval timer keeps its old countdown.
	    if (IsEnabled)
		    RestartDispatchTimer();
    }
    
    public virtual void Setup(SystemTaskSetting setting)
    {
	    EventStartType = setting.EventStartType;
	    BeginTime = TimeSpan.FromMinutes(setting.BeginTime);
	    EndTime = TimeSpan.FromMinutes(setting.EndTime);
	    IsEnabled = setting.IsEnabled;
    }

    public async Task StartEventAsync()
    {
	    Logger.LogInformation("Запуск завдання {Task}", this);
	    if (!IsEnabled)
		    return;

	    // Outside the window, or for any non-Interval type, the task waits for the next BeginTime
	    // instead of firing now.
	    if (IsInInterval)
		    await FireTaskAsync();
	    else
		    RestartDispatchTimer();
    }

    public virtual void Abort()
    {
	    _ctsDispatch?.Cancel();
	    _ctsInterval?.Cancel();
    }

    #region Dispatch logika

    private void RestartDispatchTimer()
    {
	    _ctsDispatch?.Cancel();
	    _ctsDispatch = new CancellationTokenSource();

	    double intervalMs = DispatchTimerInterval;
	    // A Periodic task with BeginTime zero lands here, since PeriodicTimer does not accept a
	    // zero period; the error is logged and nothing is scheduled.
	    if (intervalMs <= 0)
	    {
		    Logger.LogError("Now: {Now}, BeginTime: {BeginTime}", DateTime.Now, BeginTime);
		    return;
	    }

	    // Not awaited, so the timer runs in the background and this method returns at once.
	    RunDispatchAsync(intervalMs, _ctsDispatch.Token);
    }

    private async Task RunDispatchAsync(double intervalMs, CancellationToken token)
    {
	    using var timer = new PeriodicTimer(TimeSpan.FromMilliseconds(intervalMs));
	    
	    try
	    {
		    while (await timer.WaitForNextTickAsync(token))
		    {
			    try
			    {
				    await FireTaskAsync();
			    }
			    catch (Exception ex) when (ex is not OperationCanceledException)
			    {
				    Logger.LogError(ex, "Помилка запуску завдання {Task}", this);
			    }
			    // Only Periodic tasks keep ticking; a Daily task re-arms for its next BeginTime and an
			    // Interval task is re-armed by its end timer.
			    if (EventStartType != SystemEventStartType.Periodic)
			    {
				    if (EventStartType != SystemEventStartType.Interval && !token.IsCancellationRequested)
					    RestartDispatchTimer();
				    break;
			    }
		    }
	    }
	    catch (OperationCanceledException)
	    {
		    // нормальное завершение
	    }
    }
    private async Task FireTaskAsync()
    {
	    if (EventStartType == SystemEventStartType.Interval)
		    RestartIntervalTimer();

	    if (NeedWaitDefaultPage)
		    await DefaultPageWaiter.WaitAsync(ct: Token);

	    await EventStartedAsync();
    }
    
    /// <summary>
    /// Subclasses can override this to return false and start without waiting for the start screen.
    /// </summary>
    protected virtual bool NeedWaitDefaultPage => true;
    #endregion

    #region Interval logika

    
    private void RestartIntervalTimer()
    {
	    _ctsInterval?.Cancel();
	    _ctsInterval = new CancellationTokenSource();

	    double intervalMs = IntervalTimerInterval;
	    
	    if (intervalMs <= 0)
	    {
		    Logger.LogError("Now: {Now}, BeginTime: {BeginTime}", DateTime.Now, BeginTime);
		    return;
	    }

	    RunIntervalAsync(intervalMs, _ctsInterval.Token);
    }
    private async Task RunIntervalAsync(double intervalMs, CancellationToken token)
    {
	    using var timer = new PeriodicTimer(TimeSpan.FromMilliseconds(intervalMs));
	    
	    try
	    {
		    while (await timer.WaitForNextTickAsync(token))
		    {
			    await EventFinishedAsync();

			    if (EventStartType == SystemEventStartType.Interval)
			    {
				    // EndTime is exclusive, so StartEventAsync now finds the task outside its
				    // window and arms the dispatch timer for the next BeginTime.
				    await StartEventAsync();
				    break;
			    }
		    }
	    }
	    catch (OperationCanceledException)
	    {
		    // нормальное завершение
	    }
    }

    #endregion
    
    protected abstract Task EventStartedAsync();
    /// <summary>
    /// Does nothing by default; subclasses override it to undo what their start did.
    /// </summary>
    protected virtual Task EventFinishedAsync() => Task.CompletedTask;

    public virtual void Dispose()
    {
	    _notifier.TimeChanged -= OnTimeChanged;
	    
        _ctsDispatch?.Cancel();
        _ctsInterval?.Cancel();
        // Cancelling this source also runs the callbacks registered on Token, such as a subclass
        // detaching its activity handler.
        _cancellationTokenSource?.Cancel();
    }
}
