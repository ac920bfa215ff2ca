/*
 * Resolves services from the program's container when they are first needed, for classes that
 * cannot take them in their constructor.
 */
using Galdelin.Kiosk.Common.Interfaces.DI;
using Microsoft.Extensions.DependencyInjection;

namespace Galdelin.Kiosk.Common.DI;

public class ServiceResolver(IServiceProvider serviceProvider) : IServiceResolver
{
    public T Resolve<T>() => serviceProvider.GetRequiredService<T>();

    public T Resolve<T>(Action<T> configure)
    {
        T service = Resolve<T>();
        configure(service);
        return service;
    }
}
