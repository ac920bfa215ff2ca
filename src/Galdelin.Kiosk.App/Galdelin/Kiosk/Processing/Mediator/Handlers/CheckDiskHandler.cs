/*
 * Handles the server's disk check: reports the free and total space of each disk the application
 * uses, as the disk space watcher last found them, and fails when one of them is short of space
 * (the watcher then also stops payment intake).
 */
using Galdelin.Kiosk.Common.Interfaces.Health;
using Galdelin.Kiosk.Processing.Mediator.Requests;
using MediatR;
using Microsoft.Extensions.Logging;

namespace Galdelin.Kiosk.Processing.Mediator.Handlers;

public class CheckDiskHandler(IServiceProvider serviceProvider, ILogger<CheckDiskHandler> logger, IDiskSpaceWatcher diskSpaceWatcher)
    : BaseCommandHandler(serviceProvider, logger), IRequestHandler<CheckDiskCommand>
{
    private const long Mb = 1024 * 1024;

    public async Task<Unit> Handle(CheckDiskCommand request, CancellationToken cancellationToken)
    {
        LogStartCommand("Перевірка дисків...");

        var lines = diskSpaceWatcher.Disks
            .Select(x => $"{x.Name}: вільно {x.AvailableFreeSpace / Mb} МБ з {x.TotalSize / Mb} МБ")
            .ToList();
        if (diskSpaceWatcher.HasError)
            lines.Add($"Вільного місця менше {diskSpaceWatcher.ErrorLimit / Mb} МБ.");
        else if (diskSpaceWatcher.HasWarning)
            lines.Add($"Вільного місця менше {diskSpaceWatcher.WarningLimit / Mb} МБ.");

        await SendCommandResult(request, !diskSpaceWatcher.HasError, string.Join("\n", lines), cancellationToken);
        LogEndCommand("Перевірку дисків завершено.");
        return Unit.Value;
    }
}
