/*
 * Updates bill acceptance info by passing the request's BillAcceptInfos collection to the
 * repository's UpdateAsync, then returns Unit once the update finishes.
 */
using Galdelin.Kiosk.Data.Handlers.Requests.Payments;
using Galdelin.Kiosk.Data.Repository.Payments;
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Handlers.Payments;

public class BillAcceptInfosHandler(BillAcceptInfosRepository billAcceptInfosRepository)
    : IRequestHandler<UpdateBillAcceptInfos, Unit>
{
    public async Task<Unit> Handle(UpdateBillAcceptInfos request, CancellationToken cancellationToken)
    {
        await billAcceptInfosRepository.UpdateAsync(request.BillAcceptInfos, cancellationToken);
        return Unit.Value;
    }
}
