/*
 * Handles the terminal-activity command by deserializing the command's raw JSON arguments into
 * TerminalActivity and passing them to UpdateShutDownSettings. It then reports the result and
 * publishes TerminalActivityUpdatedEvent. Exceptions other than cancellation are logged and sent
 * back as a failed result instead of propagating.
 */
using Galdelin.Kiosk.Data.Handlers.Objects.Requests.Events;
using Galdelin.Kiosk.Processing.Model;
using Galdelin.Kiosk.Processing.Mediator.Requests;
using MediatR;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Galdelin.Kiosk.Processing.Mediator.Handlers;

public class UpdateTerminalActivitySettingsHandler(IServiceProvider serviceProvider, ILogger<UpdateTerminalActivitySettingsHandler> logger)
    : BaseCommandHandler(serviceProvider, logger), IRequestHandler<UpdateTerminalActivitySettings>
{
    public async Task<Unit> Handle(UpdateTerminalActivitySettings request, CancellationToken cancellationToken)
    {
        var command = request.Command;

        try
        {
            Logger.LogInformation("Виконання команди на оновлення налаштувань активності терміналу.");

            // JSON text "null" deserializes to null, which throws here. The catch below then
            // reports that as a failed command.
            var message = JsonConvert.DeserializeObject<TerminalActivity>(command.RawArgs)
                ?? throw new ArgumentNullException("Неможливо виконати команду. Передано неправильні аргументи.");

            UpdateShutDownSettings(message, out var errorMessage);

            // Success means UpdateShutDownSettings left errorMessage null or empty. Any other text
            // is sent as a failure, and the event is still published afterwards.
            await SendCommandResult(request, string.IsNullOrEmpty(errorMessage), errorMessage, cancellationToken);

            await Mediator.Publish(new TerminalActivityUpdatedEvent());
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            Logger.LogError(ex.Message);

            await SendCommandResult(request, false, ex.Message, cancellationToken);
        }

        return Unit.Value;
    }
}
