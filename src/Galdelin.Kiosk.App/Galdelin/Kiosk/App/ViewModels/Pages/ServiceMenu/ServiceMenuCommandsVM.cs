/*
 * Gives the technician menu a restart command and an update command. Each one is sent as a MediatR
 * request to whichever handler is registered. IsUpdateSoftwareButtonActive is false while an
 * update request is in progress and is always set back to true afterwards.
 */
using Galdelin.Kiosk.App.Infrastructure.Timeout;
using Galdelin.Kiosk.App.ViewModels.Base;
using Galdelin.Kiosk.Processing.Mediator.Requests;
using DotNetify;
using MediatR;
using System;
using System.Threading.Tasks;

namespace Galdelin.Kiosk.App.ViewModels.Pages.ServiceMenu;

/// <summary>
/// Service menu commands view model.
/// </summary>
[Timeoutable(300)]
public class ServiceMenuCommandsVM : ReactiveVM
{
    readonly IMediator _mediator;

    /// <summary>
    /// Gets element which represents clicking on update software button activity.
    /// </summary>
    public ReactiveProperty<bool> IsUpdateSoftwareButtonActive { get; } = new(true);

    /// <summary>
    /// Initializes a new instance of the <see cref="ServiceMenuCommandsVM"/> class.
    /// </summary>
    /// <param name="mediator"><see cref="IMediator"/>.</param>
    public ServiceMenuCommandsVM(IMediator mediator)
    {
        _mediator = mediator;
    }

    /// <summary>
    /// Asynchronous action for handling click on restart software button.
    /// </summary>
    public async Task OnRestartSoftwareClick()
    {
        // ModelDisposedToken is passed so the restart request can be cancelled when the view model
        // is disposed.
        await _mediator.Send(new RestartSoftwareRequest(), ModelDisposedToken);
    }

    /// <summary>
    /// Asynchronous action for handling click on update software button.
    /// </summary>
    public async Task OnUpdateSoftwareClick()
    {
        // The flag turns false before the request is sent, so the view can disable the button
        // while the update is awaited.
        IsUpdateSoftwareButtonActive.OnNext(false);

        try
        {
            await _mediator.Send(new UpdateSoftwareRequest());
        }
        finally
        {
            // The finally block restores the flag even when the handler throws; the exception
            // still propagates to the caller.
            IsUpdateSoftwareButtonActive.OnNext(true);
        }
    }
}
