/*
 * StartTimerWindowArgs carries Timeout, which is 30 unless given. A TimeSpan is cut to whole
 * seconds, so 90.7 s gives 90, and null keeps 30.
 */
namespace Galdelin.Kiosk.App.BlazorApp.State.Implementations.AreYouHere.Data;

public class StartTimerWindowArgs
{
    public int Timeout { get; set; } = 30;

    public StartTimerWindowArgs(){ }

    public StartTimerWindowArgs(int timeout)
        : this()
    {
        Timeout = timeout;
    }

    public StartTimerWindowArgs(TimeSpan? timeout)
        : this()
    {
        if (timeout.HasValue)
            Timeout = (int)timeout.Value.TotalSeconds;
    }
}
