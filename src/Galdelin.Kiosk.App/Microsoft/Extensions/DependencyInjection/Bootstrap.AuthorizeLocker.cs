/*
 * Registers the kiosk's access-control services. ActionThrottler is a singleton, so its counters
 * and locks last as long as the container. The card login, registration and sync services are
 * transient and read their state from the store and settings on each call.
 */
namespace Microsoft.Extensions.DependencyInjection;

using Galdelin.Kiosk.AuthorizeLocker;
using Galdelin.Kiosk.AuthorizeLocker.ServiceCards;
using Interfaces.Authorizer;

public static partial class Bootstrap
{
    public static IServiceCollection AddAuthorizeLocker( this IServiceCollection services )
    {
        services.AddSingleton<IAuthorizer, Authorizer>();
        services.AddSingleton<IActionThrottler, ActionThrottler>();

        services.AddSingleton<IServiceCardSettings, ServiceCardSettings>();
        services.AddTransient<ServiceCardLoginService>();
        services.AddTransient<ServiceCardRegistrationService>();
        services.AddTransient<ServiceCardSyncService>();

        return services;
    }
}
