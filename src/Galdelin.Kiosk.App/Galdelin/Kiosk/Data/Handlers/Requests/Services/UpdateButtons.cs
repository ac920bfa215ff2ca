/*
 * Adds or replaces the given buttons.
 */
using Galdelin.Kiosk.Data.Model.Services;
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Requests.Services;

/// <summary>
/// MediatR request answering Unit; it keeps the caller's list object itself, not a copy.
/// </summary>
public class UpdateButtons : IRequest<Unit>
{
    public List<Button> Buttons { get; }

    public UpdateButtons(List<Button> buttons)
    {
        Buttons = buttons;
    }
}
