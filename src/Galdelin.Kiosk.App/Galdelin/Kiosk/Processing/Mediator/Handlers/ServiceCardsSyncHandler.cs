/*
 * Resyncs approved service entry cards each time a UsersUpdated notification is published. A
 * failed sync is logged as a warning and is not passed on, so it does not reach the publisher.
 */
using Galdelin.Kiosk.AuthorizeLocker.ServiceCards;
using Galdelin.Kiosk.Common.Notifications;
using MediatR;
using Microsoft.Extensions.Logging;

namespace Galdelin.Kiosk.Processing.Mediator.Handlers;

public class ServiceCardsSyncHandler : INotificationHandler<UsersUpdated>
{
    private readonly ServiceCardSyncService _syncService;
    private readonly ILogger<ServiceCardsSyncHandler> _logger;

    public ServiceCardsSyncHandler(ServiceCardSyncService syncService, ILogger<ServiceCardsSyncHandler> logger)
    {
        _syncService = syncService;
        _logger = logger;
    }

    public async Task Handle(UsersUpdated notification, CancellationToken cancellationToken)
    {
        try
        {
            await _syncService.SyncApprovedCardsAsync(cancellationToken);
        }
        catch (OperationCanceledException)
        {
            // Cancellation is rethrown rather than logged, so a cancelled publish still ends as
            // cancelled.
            throw;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Не вдалося оновити картки входу після оновлення користувачів");
        }
    }
}
