/*
 * Event data with no fields; only the raising of the event carries meaning.
 */
using System;
namespace Galdelin.Kiosk.Interfaces.Skins.Event
{
    public class SkinChangedEventArgs:EventArgs
    {
        public SkinChangedEventArgs()
        {
        }
    }
}
