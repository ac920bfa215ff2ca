/*
 * Callback raised when a UI timer runs out.
 */
namespace Interfaces.UI
{
    public interface ITimeoutNotifiable
    {
        void TimerTimeout();
    }
}
