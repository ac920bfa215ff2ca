/*
 * Removes the buttons with the given ids.
 */
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Requests.Services;

public class RemoveButtons : IRequest<Unit>
{
    public List<int> ButtonIds { get; }

    public RemoveButtons(List<int> buttonIds)
    {
        ButtonIds = buttonIds;
    }
}
