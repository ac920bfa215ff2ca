/*
 * Request to show the page for a client payment: by default it does not reload, pushes the current
 * page to history, and closes any dialog window.
 */
namespace Galdelin.Kiosk.App.MediatR.Commands;

using Common.Interfaces.ClientService;
using global::MediatR;

public class LoadServicePage(IClienveldeNix clienveldeNix, bool reloadPage = false, bool pushCurrentToHistory = true) : IRequest
{
    public IClienveldeNix ClienveldeNix { get; init; } = clienveldeNix;
    public bool ReloadPage { get; init; } = reloadPage;
    public bool PushCurrentToHistory { get; init; } = pushCurrentToHistory;
    public bool NeedCloseDialogWindow { get; init; } = true;
}
