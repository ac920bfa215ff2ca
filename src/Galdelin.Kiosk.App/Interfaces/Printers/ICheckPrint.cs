/*
 * Prints a receipt on the given local printers with options for cutting, a second printer, state
 * checks and encashment, and exposes a digital signature.
 */
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Interfaces.Printers
{
    public interface ICheckPrint
    {
        string DigitalSignature { get; }
        
        /// <summary>
        /// StringDictionary stores keys in lower case, so parameter lookups ignore case.
        /// </summary>
        void PrintCheck(List<IPrinter> localPrinters, string printData, StringDictionary parameters, bool fullCutt, bool useSecondPrinter = false, bool checkPrinterState = true, bool isEncashment = false);
    }
}
