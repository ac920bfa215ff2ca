/*
 * Clears every stored kiosk device once a new kiosk registration is announced. It sends
 * DeleteAllKioskDevices through the mediator, and KioskDevicesHandler passes that request on to
 * the repository. Errors are logged and not rethrown, so a failed clear leaves the old device rows
 * in place.
 */
using Galdelin.Kiosk.Data.Handlers.Objects.Requests.Devices;
using Galdelin.Kiosk.Data.Handlers.Objects.Requests.Events;
using Galdelin.Kiosk.Data.Handlers.Requests.Kiosks;
using MediatR;
using Microsoft.Extensions.Logging;

namespace Galdelin.Kiosk.Data.Handlers.Handlers.Events;

public class AfterNewKioskRegistrationHandler : INotificationHandler<AfterNewKioskRegistrationEvent>
{
    private ILogger<AfterNewKioskRegistrationHandler> _logger;
    private IMediator _mediator;

    public AfterNewKioskRegistrationHandler(ILogger<AfterNewKioskRegistrationHandler> logger,
        IMediator mediator)
    {
        _logger = logger;
        _mediator = mediator;
    }

    public async Task Handle(AfterNewKioskRegistrationEvent notification, CancellationToken cancellationToken)
    {
        try
        {
            _logger.LogInformation("Очистка таблиці з KioskDevices.");
            await _mediator.Send(new DeleteAllKioskDevices(), cancellationToken);
        }
        catch (Exception ex)
        {
            _logger.Error(ex);
        }
    }
}
