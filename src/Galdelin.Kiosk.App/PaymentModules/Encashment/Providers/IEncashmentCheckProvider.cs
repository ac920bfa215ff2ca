/*
 * Contract for one receipt layout, selected in Bootstrap from printer settings.
 */
using Galdelin.Kiosk.Processing.Encashment;
using System.Collections.Specialized;

namespace PaymentModules.Encashment.Providers
{
    public interface IEncashmentCheckProvider
    {
        CheckToPrint Create(StringDictionary contextParams);
    }
}
