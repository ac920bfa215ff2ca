/*
 * Passes kiosk lock requests to the lock repository: adding a lock, flagging one to close, closing
 * all of them, fetching the closed locks ready to send, and marking a batch of them as sent by id.
 */
using Galdelin.Kiosk.Data.Handlers.Requests.Kiosks;
using Galdelin.Kiosk.Data.Handlers.Requests.Payments;
using Galdelin.Kiosk.Data.Model.Payments;
using Galdelin.Kiosk.Data.Repository.Payments;
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Handlers.Payments;

public class KioskLocksHandler(KioskLocksRepository kioskLocksRepository)
    : IRequestHandler<GetClosedKioskLocksReadyToSend, List<KioskLock>>,
      IRequestHandler<MarkKioskLocksAsSent, Unit>,
      IRequestHandler<InsertKioskLock>,
      IRequestHandler<MarkKioskLockNeedToClose>,
      IRequestHandler<CloseAllKioskLocks, int>
{
    public Task<List<KioskLock>> Handle(GetClosedKioskLocksReadyToSend request, CancellationToken cancellationToken)
    {
        return kioskLocksRepository.GetReadyToSendAsync(cancellationToken);
    }

    public async Task<Unit> Handle(MarkKioskLocksAsSent request, CancellationToken cancellationToken)
    {
        // All the ids in the request are marked in a single repository call.
        await kioskLocksRepository.MarkAsSentAsync(request.Ids, cancellationToken);
        return Unit.Value;
    }

    public Task<Unit> Handle(InsertKioskLock request, CancellationToken cancellationToken)
    {
        // Add is synchronous, so the handler wraps Unit in a completed task rather than awaiting
        // anything.
        kioskLocksRepository.Add(request.Id, request.ServiceId);
        return Task.FromResult(Unit.Value);
    }

    public async Task<Unit> Handle(MarkKioskLockNeedToClose request, CancellationToken cancellationToken)
    {
        await kioskLocksRepository.MarkAsClosedAsync(request.Id, cancellationToken);
        return Unit.Value;
    }

    public async Task<int> Handle(CloseAllKioskLocks request, CancellationToken cancellationToken)
    {
        // Returns the number of locks that the repository reports as closed.
        var count = await kioskLocksRepository.CloseAllAsync(cancellationToken);
        return count;
    }
}
