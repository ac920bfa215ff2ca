/*
 * Handles the server's command to clear the dependency cache: what the kiosk's services keep after
 * reading it (the property provider's kiosk properties, the language context's dictionaries) is
 * dropped and read again on its next use, as the cached-requests command and the language reload
 * do.
 */
using Galdelin.Kiosk.Interfaces.Providers;
using Galdelin.Kiosk.Processing.Mediator.Requests;
using MediatR;
using Microsoft.Extensions.Logging;

namespace Galdelin.Kiosk.Processing.Mediator.Handlers;

public class ClearDependencyCacheHandler(IServiceProvider serviceProvider, ILogger<ClearDependencyCacheHandler> logger,
    IKioskPropertyProvider kioskPropertyProvider)
    : BaseCommandHandler(serviceProvider, logger), IRequestHandler<ClearDependencyCache>
{
    public async Task<Unit> Handle(ClearDependencyCache request, CancellationToken cancellationToken)
    {
        LogStartCommand("Очищення кешу залежностей...");
        kioskPropertyProvider.ClearCache();
        ReloadLanguageDictionary();
        await SendCommandResult(request.Command, true, "Кеш залежностей очищено.", cancellationToken);
        LogEndCommand("Кеш залежностей очищено.");
        return Unit.Value;
    }
}
