/*
 * Asks for the payments whose parent is the given payment, newest close first.
 */
using Galdelin.Kiosk.Data.Model.Payments;
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Requests.Payments;

public class GetChildPayments : IRequest<List<Payment>>
{
    public long Id { get; }

    public GetChildPayments(long id)
    {
        Id = id;
    }
}
