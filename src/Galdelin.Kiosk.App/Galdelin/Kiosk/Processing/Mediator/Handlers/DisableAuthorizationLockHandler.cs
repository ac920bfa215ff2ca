/*
 * Handles the server's command to lift the service menu's login lock: an unlock is saved after the
 * last lock, so the lock no longer holds and failed attempts count again from now. The optional
 * "duration" argument (minutes) is stored with the unlock.
 */
using Galdelin.Kiosk.Processing.Mediator.Requests;
using Galdelin.Kiosk.Processing.SendLog;
using Interfaces.DB;
using MediatR;
using Microsoft.Extensions.Logging;

namespace Galdelin.Kiosk.Processing.Mediator.Handlers;

public class DisableAuthorizationLockHandler(IServiceProvider serviceProvider, ILogger<DisableAuthorizationLockHandler> logger,
    IDBAuthorizeManager authorizeManager)
    : BaseCommandHandler(serviceProvider, logger), IRequestHandler<DisableAuthorizationLockRequest>
{
    public async Task<Unit> Handle(DisableAuthorizationLockRequest request, CancellationToken cancellationToken)
    {
        LogStartCommand("Зняття блокування входу в сервісне меню...");
        var duration = int.TryParse(new KioskArguments(request.Command?.RawArgs)["duration"], out var minutes) ? minutes : 0;
        await authorizeManager.CreateUnlockAsync(duration, cancellationToken);
        await SendCommandResult(request, true, "Блокування входу в сервісне меню знято.", cancellationToken);
        LogEndCommand("Блокування входу в сервісне меню знято.");
        return Unit.Value;
    }
}
