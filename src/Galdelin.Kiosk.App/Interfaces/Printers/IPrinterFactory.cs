/*
 * Searches for printers and raises SearchEnded when a search is over.
 */
using System;
using System.Collections.Generic;

namespace Interfaces.Printers
{
    public interface IPrinterFactory
    {
        event EventHandler SearchEnded;
        IEnumerable<IPrinter> SearchPrinters();
    }
}
