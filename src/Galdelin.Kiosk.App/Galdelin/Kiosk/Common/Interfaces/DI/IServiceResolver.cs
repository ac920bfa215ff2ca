/*
 * Resolves a service of type T. An overload also passes the resolved instance to a configure
 * callback.
 */
using Microsoft.Extensions.DependencyInjection;
namespace Galdelin.Kiosk.Common.Interfaces.DI;

public interface IServiceResolver
{
    T Resolve<T>();
    T Resolve<T>(Action<T> configure);
}
