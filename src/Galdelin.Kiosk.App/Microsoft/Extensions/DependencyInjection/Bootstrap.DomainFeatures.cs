/*
 * Registers the command as a singleton, so every resolve shares one instance together with the
 * logger, API client, database manager and mapper injected into it.
 */
using Galdelin.Kiosk.Processing.Domain.Features;
using Garvifen.Dispatcher.Infrastructure.Features;

namespace Microsoft.Extensions.DependencyInjection
{
    public static partial class Bootstrap
    {
        public static IServiceCollection AddDomainFeatures(this IServiceCollection services)
        {
            services.AddSingleton <IUpdatePaymentMethodsDomainCommand, UpdatePaymentMethodsDomainCommand>();        
            return services;
        }
    }
}
