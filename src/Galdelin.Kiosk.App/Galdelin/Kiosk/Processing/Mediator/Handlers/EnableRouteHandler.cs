/*
 * Handles the server's command to enable routes: the network settings' route updating is switched
 * on and saved, so the network manager writes the kiosk's routes through the connected interface.
 */
using Galdelin.Kiosk.Processing.Mediator.Requests;
using MediatR;
using Microsoft.Extensions.Logging;

namespace Galdelin.Kiosk.Processing.Mediator.Handlers;

public class EnableRouteHandler(IServiceProvider serviceProvider, ILogger<EnableRouteHandler> logger)
    : BaseCommandHandler(serviceProvider, logger), IRequestHandler<EnableRouteRequest>
{
    public async Task<Unit> Handle(EnableRouteRequest request, CancellationToken cancellationToken)
    {
        LogStartCommand("Увімкнення оновлення маршрутів...");
        Settings.NetworkSettings.EnableRouteUpdating = true;
        lock (SettingsManager)
        {
            SettingsManager.Save();
        }

        await SendCommandResult(request, true, "Оновлення маршрутів увімкнено.", cancellationToken);
        LogEndCommand("Оновлення маршрутів увімкнено.");
        return Unit.Value;
    }
}
