/*
 * Contract for building a printable receipt from named context parameters.
 */
using Galdelin.Kiosk.Processing.Encashment;
using System.Collections.Specialized;

namespace Galdelin.Kiosk.Processing.Encashment.Factory
{
    public interface IEncashmentCheckFactory
    {
        CheckToPrint Create(StringDictionary contextParams);
    }
}
