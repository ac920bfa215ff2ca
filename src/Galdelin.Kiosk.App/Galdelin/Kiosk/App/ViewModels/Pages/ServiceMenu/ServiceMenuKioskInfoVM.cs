/*
 * Reads the software version and terminal identifier once at construction, then fetches the stored
 * address through the mediator when the view model is created.
 */
using Galdelin.Kiosk.Data.Handlers.Requests.Kiosks;
using Interfaces.Certificates;
using MediatR;
using System.Reflection;

namespace Galdelin.Kiosk.App.ViewModels.Pages.ServiceMenu;

public class ServiceMenuKioskInfoVM : ReactiveVM
{
    private readonly ITerminalIdAccessor _terminalIdAccessor;
    private readonly IMediator _mediator;
    public string SoftwareVersion { get; }
    public int? KioskId { get; }
    public string KioskAddress { get; private set; }

    public ServiceMenuKioskInfoVM(ITerminalIdAccessor terminalIdAccessor, IMediator mediator)
    {
        _terminalIdAccessor = terminalIdAccessor;
        _mediator = mediator;
        // Uses the entry assembly, meaning the host program that started the process rather than
        // this library.
        SoftwareVersion = Assembly.GetEntryAssembly()!.GetName().Version!.ToString();
        KioskId = _terminalIdAccessor.TerminalId;
    }

    public override async Task OnCreatedAsync()
    {
        // Passes ModelDisposedToken so the address request can be cancelled.
        KioskAddress = await _mediator.Send(new GetKioskProperty(Data.Enums.KioskPropertyKeys.Address), ModelDisposedToken);
        await base.OnCreatedAsync();
    }
}
