/*
 * A Lazy<T> whose value is resolved from the service provider on first use. Classes that would
 * otherwise build a dependency cycle take Lazy<T>; the start registers Lazy<> to this class.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Galdelin.Kiosk.Utilities.Common.DI.Resolvers;

public class LazyResolver<T> : Lazy<T> where T : notnull
{
    public LazyResolver(IServiceProvider serviceProvider)
        : base(serviceProvider.GetRequiredService<T>)
    {
    }
}
