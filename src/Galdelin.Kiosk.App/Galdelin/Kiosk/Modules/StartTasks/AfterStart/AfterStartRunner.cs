/*
 * Hosted service that drives the startup stage. RunAfterStartTasks runs every registered ILoader,
 * then every IAfterStartTask, then every IAsyncAfterStartTask, all resolved from one scope created
 * in the constructor. Each job is wrapped so that its exception is logged with the job's type name
 * and does not stop the others. StartAsync returns at once and does nothing. Stopping unloads the
 * loaders and stops both kinds of tasks. Jobs are resolved again on stop, so the stop calls reach
 * the same instances only for services the scope reuses.
 */
using Galdelin.Kiosk.Interfaces.AfterStartTasks;
using Interfaces;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Galdelin.Kiosk.Modules.StartTasks.AfterStart;

public class AfterStartRunner : IHostedService, IDisposable
{
    private readonly ILogger<AfterStartRunner>          _logger;
    private readonly IServiceScope                      _scope;
    protected        IServiceProvider                   ServiceProvider { get; init; }
    /// <summary>
    /// Minutes RunILoaders waits for all loaders before it moves on.
    /// </summary>
    private const    int                                ILoaderTimeoutMin = 5;

    public AfterStartRunner(ILogger<AfterStartRunner> logger, IServiceProvider serviceProvider)
    {
        _logger         = logger;
        // The scope is created once and kept for the runner's lifetime, so scoped services are
        // shared by all startup jobs and by the stop calls.
        _scope          = serviceProvider.CreateScope();
        ServiceProvider = _scope.ServiceProvider;
    }

    public void Dispose() => _scope.Dispose();

    public void RunAfterStartTasks()
    {
        // Order matters: loaders finish or time out before the synchronous tasks run, and those
        // finish before the async tasks start.
        RunILoaders();
        RunIAfterStartTasks();
        RunIAsyncAfterStartTasks();
    }

    public Task StartAsync(CancellationToken cancellationToken) => Task.CompletedTask;

    /// <summary>
    /// Arguments are evaluated in order, so loader unloads start first, then every synchronous
    /// StopTask runs to completion, then async stops start. The returned task ends when all of them
    /// have finished.
    /// </summary>
    public Task StopAsync(CancellationToken cancellationToken) => Task.WhenAll(
                                                                               UnloadILoaders(cancellationToken),
                                                                               StopIAfterStartTasks(cancellationToken),
                                                                               StopIAsyncAfterStartTasks(
                                                                                    cancellationToken));


    private void RunILoaders(CancellationToken cancellationToken = default)
    {
        // Select is lazy, so the loaders start only when WhenAll enumerates the sequence.
        var tasks = ServiceProvider.GetServices<ILoader>()
                                   .Select(async l => await SafeExecuteAsync(() => l.LoadAsync(), l.GetType().Name, cancellationToken));

        // Blocks the calling thread for up to five minutes. If loaders are still running after
        // that, startup continues without them, and any later errors they throw are still logged
        // by SafeExecuteAsync.
        Task.WhenAll(tasks)
            .Wait(TimeSpan.FromMinutes(ILoaderTimeoutMin));
    }

    private Task UnloadILoaders(CancellationToken cancellationToken = default)
    {
        var tasks = ServiceProvider.GetServices<ILoader>()
                                   .Select(async l => await SafeExecuteAsync(() => l.UnloadAsync(cancellationToken), l.GetType().Name, cancellationToken));

        return Task.WhenAll(tasks);
    }

    private void RunIAfterStartTasks(CancellationToken cancellationToken = default)
    {
        // Tasks run one after another, in the order GetServices returns them, on the calling
        // thread.
        var tasks                      = ServiceProvider.GetServices<IAfterStartTask>();
        foreach (var task in tasks)
            SafeExecute(() => task.RunTask(), task.GetType().Name);
    }

    private void RunIAsyncAfterStartTasks(CancellationToken cancellationToken = default)
    {
        var tasks = ServiceProvider
                    .GetServices<IAsyncAfterStartTask>()
                    .Select(t => SafeExecuteAsync(() => t.RunTaskAsync(cancellationToken), t.GetType().Name, cancellationToken));

        // Waits with no time limit, until the Task returned by each async task completes. For
        // tasks that hand their work to Task.Run, that happens as soon as they return.
        Task.WhenAll(tasks)
            .Wait(cancellationToken);
    }

    private Task StopIAfterStartTasks(CancellationToken cancellationToken = default)
    {
        var tasks = ServiceProvider.GetServices<IAfterStartTask>();
        foreach (var task in tasks)
            SafeExecute(() => task.StopTask(), task.GetType().Name);

        return Task.CompletedTask;
    }

    private Task StopIAsyncAfterStartTasks(CancellationToken cancellationToken = default)
    {
        var tasks = ServiceProvider.GetServices<IAsyncAfterStartTask>()
                                   .Select(t => SafeExecuteAsync(
                                               () => t.StopTaskAsync(cancellationToken),
                                               t.GetType().Name,
                                               cancellationToken));

        return Task.WhenAll(tasks);
    }

    /// <summary>
    /// Logs the start and the finish around the awaited action. An exception is logged and
    /// swallowed, so a failing job never faults the returned task, and WhenAll still waits for
    /// every other job.
    /// </summary>
    private async Task SafeExecuteAsync(Func<Task> action, string name, CancellationToken token = default)
    {
        try
        {
            _logger.LogInformation("Запуск завдання {TaskName}...", name);
            await action();
            _logger.LogInformation("Завдання {TaskName} виконано.", name);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in {TaskName}", name);
        }
    }

    /// <summary>
    /// Synchronous counterpart of SafeExecuteAsync, used for IAfterStartTask calls.
    /// </summary>
    private void SafeExecute(Action action, string name)
    {
        try
        {
            _logger.LogInformation("Запуск завдання {TaskName}...", name);
            action();
            _logger.LogInformation("Завдання {TaskName} виконано.", name);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in {TaskName}", name);
        }
    }
}
