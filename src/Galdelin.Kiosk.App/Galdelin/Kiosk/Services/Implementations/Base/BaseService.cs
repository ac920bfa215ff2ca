/*
 * Common base for kiosk services: it stores the logger and service provider and resolves IMediator
 * in the constructor. Disposal does nothing unless a derived class overrides it.
 */
using MediatR;
using Microsoft.Extensions.DependencyInjection;

namespace Galdelin.Kiosk.Services.Implementations.Base;

public abstract class BaseService : IDisposable, IAsyncDisposable
{
    protected readonly Microsoft.Extensions.Logging.ILogger Logger;
    protected readonly IServiceProvider ServiceProvider;
    protected readonly IMediator Mediator;

    public BaseService(Microsoft.Extensions.Logging.ILogger<BaseService> logger, IServiceProvider serviceProvider)
    {
        Logger = logger;
        ServiceProvider = serviceProvider;
        // If IMediator is not registered, this throws and every derived service fails to
        // construct.
        Mediator = ServiceProvider.GetRequiredService<IMediator>();
    }

    public virtual void Dispose() { }

    public virtual ValueTask DisposeAsync() => ValueTask.CompletedTask;
}
