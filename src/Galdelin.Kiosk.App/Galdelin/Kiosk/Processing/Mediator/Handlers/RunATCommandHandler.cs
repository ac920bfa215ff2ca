/*
 * Handles the server's AT commands: the command's arguments hold a RunATCommands list (JSON), each
 * entry is sent to the kiosk's first modem in turn and its answer goes into the result. A command
 * that fails fails the whole result, and with StopСommandExecutionAfterAnError set the rest are not
 * sent. A kiosk without a modem reports so.
 */
using Galdelin.Kiosk.Processing.Mediator.Requests;
using Garvifen.BusinessObjects.ATCommands;
using MediatR;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace Galdelin.Kiosk.Processing.Mediator.Handlers;

public class RunATCommandHandler(IServiceProvider serviceProvider, ILogger<RunATCommandHandler> logger)
    : BaseCommandHandler(serviceProvider, logger), IRequestHandler<RunATCommand>
{
    public async Task<Unit> Handle(RunATCommand request, CancellationToken cancellationToken)
    {
        var commands = string.IsNullOrWhiteSpace(request.Command?.RawArgs)
            ? null
            : JsonConvert.DeserializeObject<RunATCommands>(request.Command.RawArgs);
        if (commands?.Commands is not { Count: > 0 })
        {
            await SendCommandResult(request, false, "Список АТ команд порожній.", cancellationToken);
            return Unit.Value;
        }

        var modem = NetworkDeviceManager.Modems?.FirstOrDefault();
        if (modem == null)
        {
            await SendCommandResult(request, false, "Не знайдено модем для відправки команди.", cancellationToken);
            return Unit.Value;
        }

        LogStartCommand($"Відправка АТ команд: {commands.Commands.Count}...");
        var success = true;
        var lines = new List<string>();
        foreach (var commandData in commands.Commands)
        {
            var (isSuccess, response) = await modem.SendCommandAsync(commandData, cancellationToken);
            lines.Add($"{commandData}: {response}");
            success &= isSuccess;
            if (!isSuccess && commands.StopСommandExecutionAfterAnError)
                break;
        }

        await SendCommandResult(request, success, string.Join("\n", lines), cancellationToken);
        LogEndCommand("Відправку АТ команд завершено.");
        return Unit.Value;
    }
}
