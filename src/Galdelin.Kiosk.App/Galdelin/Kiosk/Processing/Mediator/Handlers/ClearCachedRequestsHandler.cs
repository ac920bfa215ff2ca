/*
 * Handles the server's command to clear cached requests: the kiosk properties, which the property
 * provider keeps after reading them from the database, are read again on their next use; the
 * provider's CacheChanged lets their readers (the remote controller's settings) reload them.
 */
using Galdelin.Kiosk.Interfaces.Providers;
using Galdelin.Kiosk.Processing.Mediator.Requests;
using MediatR;
using Microsoft.Extensions.Logging;

namespace Galdelin.Kiosk.Processing.Mediator.Handlers;

public class ClearCachedRequestsHandler(IServiceProvider serviceProvider, ILogger<ClearCachedRequestsHandler> logger,
    IKioskPropertyProvider kioskPropertyProvider)
    : BaseCommandHandler(serviceProvider, logger), IRequestHandler<ClearCachedRequestsRequest>
{
    public async Task<Unit> Handle(ClearCachedRequestsRequest request, CancellationToken cancellationToken)
    {
        LogStartCommand("Очищення збережених запитів...");
        kioskPropertyProvider.ClearCache();
        await SendCommandResult(request.Command, true, "Збережені запити очищено.", cancellationToken);
        LogEndCommand("Збережені запити очищено.");
        return Unit.Value;
    }
}
