/*
 * Deletes bill return history records whose send date falls before the request's BeforeDate by
 * passing that cutoff and the cancellation token to the repository, then returns Unit when done.
 */
using Galdelin.Kiosk.Data.Handlers.Objects.Requests.Payments;
using Galdelin.Kiosk.Data.Repository.Payments;
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Handlers.Payments;

public class BillsReturnHistoryHandler(BillsReturnHistoryRepository billsReturnHistoryRepository)
    : IRequestHandler<DeleteBillsReturnHistoryWithSendDateBefore, Unit>
{
    public async Task<Unit> Handle(DeleteBillsReturnHistoryWithSendDateBefore request, CancellationToken cancellationToken)
    {
        await billsReturnHistoryRepository.DeleteBillsReturnHistoryWithSendDateBeforeAsync(request.BeforeDate, cancellationToken);
        return Unit.Value;
    }
}
