/*
 * Registers a second service type that resolves to the scoped registration of another one, so both
 * types give the same instance within a scope.
 */
namespace Microsoft.Extensions.DependencyInjection;

public static class ForwardExtensions
{
    public static IServiceCollection ForwardScoped<TService, TImplementation>(this IServiceCollection services)
        where TService : class
        where TImplementation : class, TService
    {
        services.AddScoped<TService>(sp => sp.GetRequiredService<TImplementation>());
        return services;
    }
}
