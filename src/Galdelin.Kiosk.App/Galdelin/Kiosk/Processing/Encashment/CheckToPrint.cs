/*
 * Receipt ready for printing: a template string plus named string parameters.
 */
using System.Collections.Specialized;

namespace Galdelin.Kiosk.Processing.Encashment
{
    public class CheckToPrint
    {
        public string Template { get; set; }
        public StringDictionary Parameters { get; set; }
    }
}
