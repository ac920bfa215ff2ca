/*
 * Asks for the cash desk service.
 */
using Galdelin.Kiosk.Data.Model.Services;
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Objects.Requests.Services;

public class GetCashDeskService : IRequest<Service?>
{
}
