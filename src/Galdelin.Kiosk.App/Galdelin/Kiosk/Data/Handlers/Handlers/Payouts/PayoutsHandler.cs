/*
 * Sends three payout requests straight to the payouts repository: closing all payouts older than a
 * cutoff, fetching the next payout ready to send while skipping given ids, and marking one payout
 * as sent. The handler keeps no state between calls.
 */
using Galdelin.Kiosk.Data.Handlers.Objects.Requests.Payouts;
using Galdelin.Kiosk.Data.Model.Payouts;
using Galdelin.Kiosk.Data.Repository.Payouts;
using Galdelin.Kiosk.Data.Repository.Services;
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Handlers.Payouts;

public class PayoutsHandler(
    PayoutsRepository payoutsRepository,
    ServiceRatesRepository serviceRatesRepository,
    IMediator mediator)
    : IRequestHandler<CloseAllPayouts, int>,
        IRequestHandler<GetPayoutToSend, Payout?>,
        IRequestHandler<MarkPayoutAsSent>
{
    public Task<int> Handle(CloseAllPayouts request, CancellationToken cancellationToken)
    {
        // Returns the count that the repository reports for the payouts it closed.
        return payoutsRepository.CloseAllAsync(request.OlderThen, cancellationToken);
    }

    public Task<Payout?> Handle(GetPayoutToSend request, CancellationToken cancellationToken)
    {
        // The result is null when no payout qualifies, and the SkipIds are passed on so the
        // repository leaves those payouts out of the pick.
        return payoutsRepository.GetReadyToSendAsync(request.Id, request.SkipIds, cancellationToken);
    }

    public async Task<Unit> Handle(MarkPayoutAsSent request, CancellationToken cancellationToken)
    {
        await payoutsRepository.MarkAsSentAsync(request.Id, cancellationToken);
        return Unit.Value;
    }
}
