/*
 * Lists the printers installed in the system, each with driver, port, status and error fields as
 * settable properties.
 */
using System.Collections.Generic;

namespace Interfaces.Printers
{
    public interface IInstalledPrinterProvider
    {
        List<IInstalledPrinter> AvailablePrinters { get; }
    }

    public interface IInstalledPrinter
    {
        /// <summary>
        /// Offline has a different number in each enum: 7 in PrinterStatus, 8 in WinPrinterState
        /// and 9 in ErrorState, so values must not be cast from one enum to another.
        /// </summary>
        Enum.PrinterStatus PrinterStatus { get; set; }
        Enum.WinPrinterState PrinterState { get; set; }
        string DriverName { get; set; }
        Enum.ExtendedPrinterStatus ExtendedPrinterStatus { get; set; }
        Enum.ErrorState ErrorState { get; set; }

        bool IsOffline { get; set; }
        string Name { get; set; }
        string PortName { get; set; }
        string Status { get; set; }
        int ClientPrintSchemaVersion { get; set; }
    }
}
