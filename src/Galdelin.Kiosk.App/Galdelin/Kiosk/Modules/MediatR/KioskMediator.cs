/*
 * Runs every MediatR request and notification inside a new dependency scope created from the root
 * provider, and saves any pending database changes before that scope is disposed. Each public Send
 * or Publish builds a MediatR Mediator over the scope's GetService, so handlers and pipeline
 * behaviors resolve from that scope. ExecuteScopeAsync then looks up a KioskDbContext in the same
 * scope and saves it only if its change tracker holds changes. Five debug log steps, named after
 * the runtime type of the request, trace each call.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Galdelin.Kiosk.Data.Repository;

namespace Galdelin.Kiosk.Modules.MediatR;

public class KioskMediator(
    IServiceProvider serviceProvider,
    ILogger<KioskMediator> logger) : IMediator
{
    private readonly IServiceProvider _serviceProvider = serviceProvider;
    private readonly ILogger<KioskMediator> _logger = logger;

    /// <summary>
    /// The order matters: the save runs after the handler finishes but before the using block
    /// disposes the scope and the services it created. If the action throws, the save is skipped
    /// and the scope is still disposed, so tracked changes are not written.
    /// </summary>
    private async Task ExecuteScopeAsync(
        Func<IServiceProvider, Task> action, string requestName)
    {
        _logger.LogDebug($"[KioskMediator] STEP 1: Створення scope для {requestName}");
            
        using (var scope = _serviceProvider.CreateScope())
        {
            _logger.LogDebug($"[KioskMediator] STEP 2: Запуск action (резолв + робота хендлера) для {requestName}");
            await action(scope.ServiceProvider).ConfigureAwait(false);

            _logger.LogDebug($"[KioskMediator] STEP 3: Початок перевірки БД для {requestName}");
            // GetService returns null rather than throwing when no KioskDbContext is registered,
            // which means no save is attempted.
            var db = scope.ServiceProvider.GetService<KioskDbContext>();

            if (db != null && db.ChangeTracker.HasChanges())
            {
                _logger.LogDebug($"[KioskMediator] STEP 4: Збереження змін у БД для {requestName}");
                await db.SaveChangesAsync();
            }

            _logger.LogDebug($"[KioskMediator] STEP 5: Завершення scope для {requestName}");
        }
    }

    /// <summary>
    /// Same flow as the non-generic overload, but the handler's result is held until the save
    /// completes. If the save fails, the call throws even though the handler succeeded.
    /// </summary>
    private async Task<T> ExecuteScopeAsync<T>(
        Func<IServiceProvider, Task<T>> action, string requestName)
    {
        _logger.LogDebug($"[KioskMediator] STEP 1: Створення scope для {requestName}");
            
        using (var scope = _serviceProvider.CreateScope())
        {
            _logger.LogDebug($"[KioskMediator] STEP 2: Запуск action (резолв + робота хендлера) для {requestName}");
            var result = await action(scope.ServiceProvider).ConfigureAwait(false);

            _logger.LogDebug($"[KioskMediator] STEP 3: Початок перевірки БД для {requestName}");
            var db = scope.ServiceProvider.GetService<KioskDbContext>();

            if (db != null && db.ChangeTracker.HasChanges())
            {
                _logger.LogDebug($"[KioskMediator] STEP 4: Збереження змін у БД для {requestName}");
                await db.SaveChangesAsync();
            }

            _logger.LogDebug($"[KioskMediator] STEP 5: Завершення scope для {requestName}");

            return result;
        }
    }

    /// <summary>
    /// The name is only used in the log lines. A request of type PayCommand logs as "PayCommand",
    /// and a null request logs as "UnknownRequest".
    /// </summary>
    public Task<TResponse> Send<TResponse>(IRequest<TResponse> request, CancellationToken cancellationToken = default)
        => ExecuteScopeAsync(sp =>
        {
            // A new Mediator is created on every call so that handlers and behaviors come from
            // this call's scope, not from the root provider.
            var mediator = new Mediator(sp.GetService);
            return mediator.Send(request, cancellationToken);
        }, request?.GetType().Name ?? "UnknownRequest");

    public Task<object?> Send(object request, CancellationToken cancellationToken = default)
        => ExecuteScopeAsync(sp =>
        {
            var mediator = new Mediator(sp.GetService);
            return mediator.Send(request, cancellationToken);
        }, request?.GetType().Name ?? "UnknownObjectRequest");

    /// <summary>
    /// All handlers of one notification share one scope, and their changes are saved together once
    /// they have all run.
    /// </summary>
    public Task Publish(object notification, CancellationToken cancellationToken = default)
        => ExecuteScopeAsync(sp =>
        {
            var mediator = new Mediator(sp.GetService);
            return mediator.Publish(notification, cancellationToken);
        }, notification?.GetType().Name ?? "UnknownNotification");

    public Task Publish<TNotification>(TNotification notification, CancellationToken cancellationToken = default)
        where TNotification : INotification
        => ExecuteScopeAsync(sp =>
        {
            var mediator = new Mediator(sp.GetService);
            return mediator.Publish(notification, cancellationToken);
        }, notification?.GetType().Name ?? "UnknownNotificationT");
}
