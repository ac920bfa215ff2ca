namespace Galdelin.Kiosk.App.BlazorApp.State.Interfaces.Timeout
{
    /// <summary>
    /// Provides mechanisms for monitoring inactivity over a custom time
    /// to automatically trigger actions
    /// </summary>
    public interface ITimeoutService
    {
        /// <summary>
        /// Gets value indicating whether inactivity period
        /// has reached the specified timeout
        /// </summary>
        bool IsTimedOut { get; }

        /// <summary>
        /// Event triggered when half of the timeout elapses without activity
        /// </summary>
        public event Func<Task>? OnHalfTimeout;

        /// <summary>
        /// Event triggered when timeout elapses without activity
        /// </summary>
        public event Func<Task>? OnTimeout;

        /// <summary>
        /// Starts monitoring a new interval for user inactivity
        /// </summary>
        /// <param name="timeout">Timeout duration after which the timeout event should be triggered</param>
        void Start(TimeSpan timeout, bool useActivityTracker = true, bool useActivityTrackerAfterStop = false);

        /// <summary>
        /// Stops monitoring an interval for the current timing event 
        /// </summary>
        void Stop();

        /// <summary>
        /// Resets the current interval to the previous custom duration set by the Start method
        /// and restarts measurement
        /// </summary>
        void Reset();

        /// <summary>
        /// Pause current inerval
        /// </summary>
        void Pause();

        /// <summary>
        /// Resume current inerval
        /// </summary>
        void Resume();
    }
}
