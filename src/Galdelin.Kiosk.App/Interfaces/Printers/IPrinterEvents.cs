/*
 * Printer change notifications. They use plain EventHandler and carry no data, so subscribers read
 * the new values from the printer's state properties.
 */
using System;

namespace Interfaces.Printers
{
    public interface IPrinterEvents
    {
        event EventHandler PrinterStateChanged;
        event EventHandler CoverStateChanged;
        event EventHandler PaperSensorStateChanged;
        event EventHandler PaperFeed;
        event EventHandler Error;
        void CallEvents();
        bool CallPrinterStateChangedEvent { get; set; }
    }
}
