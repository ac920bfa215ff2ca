/*
 * Two callbacks for a window, one while it closes and one once it has closed.
 */
namespace Interfaces.UI
{
    public interface ICloseNotifiable
    {
        void WindowClosing();

        void WindowClosed();
    }
}
