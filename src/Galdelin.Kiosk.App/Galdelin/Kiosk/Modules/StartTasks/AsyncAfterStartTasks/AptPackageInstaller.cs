/*
 * An async after-start task with two helpers. ExecuteSafe runs a delegate and logs any exception
 * instead of rethrowing it. InstallXserverXorgVideoIntel asks AptHelper to make sure the
 * xserver-xorg-video-intel package is installed.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Galdelin.Kiosk.Interfaces.AfterStartTasks;
using Galdelin.Kiosk.Utilities;
using Microsoft.Extensions.Logging;

namespace Galdelin.Kiosk.Modules.StartTasks.AsyncAfterStartTasks;

internal class AptPackageInstaller : IAsyncAfterStartTask
{
    private readonly ILogger<AptPackageInstaller> _logger;

    public AptPackageInstaller(ILogger<AptPackageInstaller> logger)
    {
        _logger = logger;
    }


    public async Task RunTaskAsync(CancellationToken token = default)
    {
    }

    public Task StopTaskAsync(CancellationToken token = default)
    {
        return Task.CompletedTask;
    }

    /// <summary>
    /// An exception from the delegate is logged with its message and swallowed, so the returned
    /// task completes normally. The token is handed to the delegate unchanged.
    /// </summary>
    public async Task ExecuteSafe(Func<CancellationToken, Task> task, CancellationToken token = default)
    {
        try
        {
            await task(token);
        }
        catch (Exception e)
        {
            _logger.LogError(e, e.Message);
        }
    }

    public async Task InstallXserverXorgVideoIntel(CancellationToken token = default)
    {
        
        var isInstalled = await AptHelper.EnsurePackageInstalledAsync("xserver-xorg-video-intel", cancellationToken: CancellationToken.None);
    }
}
