/*
 * Event data of a dialog's result.
 */
using System;

namespace Interfaces.Event.Dialog
{
    public class DialogEventArgs : EventArgs
    {
    }
}
