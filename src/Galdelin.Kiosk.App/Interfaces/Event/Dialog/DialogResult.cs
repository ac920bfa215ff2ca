/*
 * The three outcomes a kiosk dialog can return, plus the handler type for dialog result events.
 */
namespace Interfaces.Event.Dialog
{
    public enum DialogResult
    {
        OK,
        Accept,
        Decline
    }

    public delegate void DialogResultEventHandler(object sender, DialogEventArgs args);
}
