/*
 * Hands the context parameters to whichever provider was chosen at registration, so the receipt
 * layout that gets built depends on the kiosk's printer settings.
 */
using System.Collections.Specialized;
using Galdelin.Kiosk.Processing.Encashment.Factory;
using PaymentModules.Encashment.Providers;

namespace Galdelin.Kiosk.Processing.Encashment.Factory
{
    public class EncashmentCheckFactory : IEncashmentCheckFactory
    {
        private readonly IEncashmentCheckProvider _checkProvider;

        public EncashmentCheckFactory(IEncashmentCheckProvider checkProvider)
        {
            _checkProvider = checkProvider;
        }
        
        public CheckToPrint Create(StringDictionary contextParams)
        {
            return _checkProvider.Create(contextParams);
        }
    }
}
