/*
 * Handles changes to service buttons through IButtonsRepository. One request writes the buttons it
 * carries, and another removes buttons by their ids; both return Unit after the repository call
 * finishes.
 */
using Galdelin.Kiosk.Data.Handlers.Objects.Requests.Services;
using Galdelin.Kiosk.Data.Handlers.Requests.Services;
using Galdelin.Kiosk.Data.Repository.Interfaces;
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Handlers.Services;

public class ButtonsHandler(IButtonsRepository buttonsRepository) : IRequestHandler<UpdateButtons, Unit>,
    IRequestHandler<RemoveButtons, Unit>
{
    public async Task<Unit> Handle(UpdateButtons request, CancellationToken cancellationToken)
    {
        await buttonsRepository.UpdateAsync(request.Buttons, cancellationToken);
        return Unit.Value;
    }

    public async Task<Unit> Handle(RemoveButtons request, CancellationToken cancellationToken)
    {
        // Only ids are passed, so removal needs no button objects.
        await buttonsRepository.RemoveAsync(request.ButtonIds, cancellationToken);
        return Unit.Value;
    }
}
