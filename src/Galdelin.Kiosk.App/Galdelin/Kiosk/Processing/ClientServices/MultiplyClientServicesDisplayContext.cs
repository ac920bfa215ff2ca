/*
 * Display context for the cart, identical to the base one but built over the cart services
 * context, so cart navigation is tracked separately.
 */
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Interfaces.Statistic;

namespace Galdelin.Kiosk.Processing.ClientServices;

internal class MultiplyClientServicesDisplayContext : ClientServicesDisplayContext, IMultiplyClientServicesDisplayContext
{
    public MultiplyClientServicesDisplayContext(MultiplyClientServicesContext servicesContext,
        IStatisticAccounter statisticAccounter) :
        base(servicesContext, statisticAccounter)
    {
    }
}
