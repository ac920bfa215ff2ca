/*
 * After the mediator announces its initialization, this handler flushes the events held by the
 * event log service so they get stored.
 */
using Galdelin.Kiosk.Data.Handlers.Objects.Requests.Events;
using Galdelin.Kiosk.Common.Interfaces.Events;
using Microsoft.Extensions.Logging;
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Handlers.Events;

public class MedatorInitializedHandler : INotificationHandler<MedatorInitializedEvent>
{
    private readonly ILogger<MedatorInitializedHandler> _logger;
    private readonly IEventLogService _eventsLogService;

    public MedatorInitializedHandler(ILogger<MedatorInitializedHandler> logger,
        IEventLogService eventsLogService)
    {
        _logger = logger;
        _eventsLogService = eventsLogService;
    }
    /// <summary>
    /// Unlike the other event handlers, this one has no try/catch: a failing flush surfaces to the
    /// caller that published the notification.
    /// </summary>
    public Task Handle(MedatorInitializedEvent notification, CancellationToken cancellationToken)
    {
        _logger.LogInformation("Зберігання подій після ініціалізації.");
        return _eventsLogService.FlushAsync(cancellationToken);
    }
}
