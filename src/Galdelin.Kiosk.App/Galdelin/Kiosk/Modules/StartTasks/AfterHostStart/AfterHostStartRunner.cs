/*
 * Runs the registered synchronous and asynchronous after-start tasks inside one DI scope, which is
 * created with the runner, and stops them when the host stops. StartAsync does nothing, so
 * RunAfterHostStartTasks must be called separately. Any exception from a task is logged and
 * swallowed, so one failing task does not keep the others from running or stopping.
 */
using Galdelin.Kiosk.Interfaces.AfterStartTasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Galdelin.Kiosk.Modules.StartTasks.AfterHostStart;

public class AfterHostStartRunner(
    ILogger<AfterHostStartRunner> logger,
    IServiceProvider serviceProvider) : IHostedService, IDisposable
{
    private readonly ILogger<AfterHostStartRunner> _logger = logger;
    private const int ILoaderTimeoutMin = 5;
    /// <summary>
    /// Scoped task registrations resolve to the same instances for run and stop. Transient ones are
    /// resolved anew on each call.
    /// </summary>
    private readonly IServiceScope _scope = serviceProvider.CreateScope();
    protected IServiceProvider ServiceProvider => _scope.ServiceProvider;

    public void RunAfterHostStartTasks()
    {
        // Synchronous tasks finish one by one before any asynchronous task starts.
        RunIAfterHostStartTasks();
        RunIAsyncAfterHostStartTasks();
    }


    public Task StartAsync(CancellationToken cancellationToken)
    {
        return Task.CompletedTask;
    }

    public Task StopAsync(CancellationToken cancellationToken)
    {
        // Arguments are evaluated left to right, so every synchronous StopTask has returned before
        // the asynchronous stops begin.
        return Task.WhenAll(
            StopIAfterHostStartTasks(cancellationToken),
            StopIAsyncAfterHostStartTasks(cancellationToken));
    }

    public void Dispose()
    {
        _scope.Dispose();
    }

    private void RunIAfterHostStartTasks(CancellationToken cancellationToken = default)
    {
        var tasks = ServiceProvider.GetServices<IAfterHostStartTask>();
        foreach (var task in tasks)
            SafeExecute(() => task.RunTask(), task.GetType().Name);
    }

    private Task StopIAfterHostStartTasks(CancellationToken cancellationToken = default)
    {
        var tasks = ServiceProvider.GetServices<IAfterHostStartTask>();
        foreach (var task in tasks)
            SafeExecute(() => task.StopTask(), task.GetType().Name);
        return Task.CompletedTask;
    }

    private void RunIAsyncAfterHostStartTasks(CancellationToken cancellationToken = default)
    {
        var tasks = ServiceProvider.GetServices<IAsyncAfterHostStartTask>()
            .Select(t => SafeExecuteAsync(() => t.RunTaskAsync(cancellationToken), t.GetType().Name, cancellationToken));
        // Blocks the caller until all async tasks finish. The token passed in from
        // RunAfterHostStartTasks is default, so this wait cannot be cancelled.
        Task.WhenAll(tasks).Wait(cancellationToken);
    }

    private Task StopIAsyncAfterHostStartTasks(CancellationToken cancellationToken = default)
    {
        var tasks = ServiceProvider.GetServices<IAsyncAfterHostStartTask>()
            .Select(t => SafeExecuteAsync(() => t.StopTaskAsync(cancellationToken), t.GetType().Name, cancellationToken));
        return Task.WhenAll(tasks);
    }

    /// <summary>
    /// Invoking action inside the try also catches exceptions thrown synchronously before its first
    /// await.
    /// </summary>
    private async Task SafeExecuteAsync(Func<Task> action, string name, CancellationToken token = default)
    {
        try
        {
            await action();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in {TaskName}", name);
        }
    }
    
    private void SafeExecute(Action action, string name)
    {
        try
        {
            action();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in {TaskName}", name);
        }
    }
}
