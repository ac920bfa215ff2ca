/*
 * Resolves a reference-type service by its type through a single generic call.
 */
namespace Intefaces.Factories;

public interface IScopedServiceFactory
{
    T Resolve<T>() where T : class;
}
