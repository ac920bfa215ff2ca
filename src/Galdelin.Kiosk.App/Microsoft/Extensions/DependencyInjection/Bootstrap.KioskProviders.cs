/*
 * Registers the kiosk providers with the service container and returns the collection for
 * chaining.
 */
using Galdelin.Kiosk.Common.Interfaces.Providers;
using Galdelin.Kiosk.Interfaces.Providers;
using Galdelin.Kiosk.Providers.Implementations;
using Microsoft.Extensions.DependencyInjection;

namespace Microsoft.Extensions.DependencyInjection
{
    public static partial class Bootstrap
    {
        public static IServiceCollection AddKioskProviders(this IServiceCollection services)
        {
            services.AddScoped<IParameterLocalizer, ParameterLocalizer>();
            services.AddScoped<IKioskInfoProvider, KioskInfoProvider>();

            // As a singleton, the property caches last for the application's lifetime and are
            // emptied only through ClearCache or ClearCacheValue.
            services.AddSingleton<IKioskPropertyProvider, KioskPropertyProvider>();

            services.AddSingleton<IPaymentTimeProvider, PaymentTimeProvider>();

            return services;
        }
    }
}
