/*
 * Asks for the payment counts of the services.
 */
using Galdelin.Kiosk.Data.Model.Services;
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Requests.Services;

public class GetServiceRates : IRequest<List<ServiceRate>?>
{
}
