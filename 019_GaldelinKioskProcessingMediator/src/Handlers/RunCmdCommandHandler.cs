/*
 * Handles the remote commands that run a command line on the kiosk. RunCmdCommand runs the command
 * text the server sends in the command's ExtendedData through the system's shell; ClearDnsCache
 * flushes the resolver's cache (systemd's resolvectl on Linux, ipconfig on Windows). Each reports
 * success when the command wrote nothing to its error output, with what it wrote as the message.
 */
using System.Runtime.InteropServices;
using Galdelin.Kiosk.Processing.Mediator.Requests;
using Galdelin.Kiosk.Utilities;
using MediatR;
using Microsoft.Extensions.Logging;

namespace Galdelin.Kiosk.Processing.Mediator.Handlers;

public class RunCmdCommandHandler : BaseCommandHandler, IRequestHandler<RunCmdCommand>, IRequestHandler<ClearDnsCache>
{
    public RunCmdCommandHandler(IServiceProvider serviceProvider, ILogger<RunCmdCommandHandler> logger) : base(serviceProvider, logger)
    {
    }

    public Task<Unit> Handle(RunCmdCommand request, CancellationToken cancellationToken)
        => RunAsync(request, request.Command?.ExtendedData, cancellationToken);

    public Task<Unit> Handle(ClearDnsCache request, CancellationToken cancellationToken)
        => RunAsync(request, RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? "ipconfig /flushdns" : "resolvectl flush-caches", cancellationToken);

    private async Task<Unit> RunAsync(BaseRequest request, string commandLine, CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(commandLine))
        {
            await SendCommandResult(request, false, "Команду не вказано", cancellationToken);
            return Unit.Value;
        }

        LogStartCommand($"Виконання команди: {commandLine}");
        var (output, error) = await CmdCommand.RunCmdCommandAsync(commandLine, false, cancellationToken);
        var success = string.IsNullOrWhiteSpace(error);
        await SendCommandResult(request, success, (success ? output : error).Trim(), cancellationToken);
        LogEndCommand($"Команду виконано: {commandLine}");
        return Unit.Value;
    }
}
