/*
 * The printers installed on this machine (CUPS queues on Linux, Windows printers on Windows), as
 * the service menu's printer settings list them; read anew on every call.
 */
using System.Collections.Generic;
using Interfaces.Printers;

namespace PrintersManager.Printers.Other
{
    public class InstalledPrinterProvider : IInstalledPrinterProvider
    {
        public List<IInstalledPrinter> AvailablePrinters => InstalledPrinter.GetList();
    }
}
