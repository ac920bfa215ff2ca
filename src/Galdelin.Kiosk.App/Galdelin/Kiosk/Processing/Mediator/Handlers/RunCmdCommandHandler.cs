/*
 * Handles the remote commands that run a command line on the kiosk. RunCmdCommand runs the command
 * text the server sends in the command's ExtendedData through the system's shell, and RunExeFile
 * the program file named there (with its arguments); ClearDnsCache flushes the resolver's cache
 * (systemd's resolvectl on Linux, ipconfig on Windows); EnableFirewallRequest and DisableFirewall
 * switch the system's firewall on or off (ufw on Linux, netsh on Windows). Each reports success
 * when the command wrote nothing to its error output, with what it wrote as the message.
 */
using System.Runtime.InteropServices;
using Galdelin.Kiosk.Processing.Mediator.Requests;
using Galdelin.Kiosk.Utilities;
using Garvifen.BusinessObjects.Kiosk;
using MediatR;
using Microsoft.Extensions.Logging;

namespace Galdelin.Kiosk.Processing.Mediator.Handlers;

public class RunCmdCommandHandler : BaseCommandHandler, IRequestHandler<RunCmdCommand>, IRequestHandler<ClearDnsCache>,
    IRequestHandler<RunExeFile>, IRequestHandler<EnableFirewallRequest>, IRequestHandler<DisableFirewall>
{
    private static bool IsWindows => RuntimeInformation.IsOSPlatform(OSPlatform.Windows);

    public RunCmdCommandHandler(IServiceProvider serviceProvider, ILogger<RunCmdCommandHandler> logger) : base(serviceProvider, logger)
    {
    }

    public Task<Unit> Handle(RunCmdCommand request, CancellationToken cancellationToken)
        => RunAsync(request.Command, request.Command?.ExtendedData, cancellationToken);

    public Task<Unit> Handle(ClearDnsCache request, CancellationToken cancellationToken)
        => RunAsync(request.Command, IsWindows ? "ipconfig /flushdns" : "resolvectl flush-caches", cancellationToken);

    public Task<Unit> Handle(RunExeFile request, CancellationToken cancellationToken)
        => RunAsync(request.Command, request.Command?.ExtendedData, cancellationToken);

    public Task<Unit> Handle(EnableFirewallRequest request, CancellationToken cancellationToken)
        => RunAsync(request.Command, IsWindows ? "netsh advfirewall set allprofiles state on" : "sudo -n ufw --force enable", cancellationToken);

    public Task<Unit> Handle(DisableFirewall request, CancellationToken cancellationToken)
        => RunAsync(request.Command, IsWindows ? "netsh advfirewall set allprofiles state off" : "sudo -n ufw disable", cancellationToken);

    private async Task<Unit> RunAsync(KioskCommand command, string commandLine, CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(commandLine))
        {
            await SendCommandResult(command, false, "Команду не вказано", cancellationToken);
            return Unit.Value;
        }

        LogStartCommand($"Виконання команди: {commandLine}");
        var (output, error) = await CmdCommand.RunCmdCommandAsync(commandLine, false, cancellationToken);
        var success = string.IsNullOrWhiteSpace(error);
        await SendCommandResult(command, success, (success ? output : error).Trim(), cancellationToken);
        LogEndCommand($"Команду виконано: {commandLine}");
        return Unit.Value;
    }
}
