/*
 * Carries out a partial cash collection by passing the request's user id and close date to
 * PartialEncashmentsRepository.
 */
using Galdelin.Kiosk.Data.Handlers.Objects.Requests.Payments;
using Galdelin.Kiosk.Data.Repository.PartialEncashments;
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Handlers.PartialEncashments;

public class PartialEncashmentsHandler :
  IRequestHandler<ToCarryOutPartialEncashment>
{
    private readonly PartialEncashmentsRepository _partialEncashmentsRepository;

    public PartialEncashmentsHandler(PartialEncashmentsRepository partialEncashmentsRepository)
    {
        _partialEncashmentsRepository = partialEncashmentsRepository;
    }

    /// <summary>
    /// The returned Unit only signals that the repository call has finished; the handler reports no
    /// result of its own.
    /// </summary>
    public async Task<Unit> Handle(ToCarryOutPartialEncashment request, CancellationToken cancellationToken)
    {
        await _partialEncashmentsRepository.ToCarryOutPartialEncashment(request.UserId, request.CloseDate);
        return Unit.Value;
    }
}
