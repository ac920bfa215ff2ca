/*
 * Printer status view with online state, error flags, paper sensor and cover state, text
 * descriptions and a check flag. It repeats IPrinterEvents, which adds no second set of events.
 */
using Interfaces.Printers.Enum;

namespace Interfaces.Printers
{
    public interface IPrinterState : IPrinterEvents
    {
        PrinterState PrinterState { get; }
        ErrorType ErrorType { get; }
        PaperSensorState PaperSensorState { get; }
        CoverState CoverState { get; }

        string PrinterStateDesc { get; }
        string ErrorTypeDescription { get; }
        bool CheckStatus { get; set; }

        void RefreshPrinterState(PrinterState state);
    }
}
