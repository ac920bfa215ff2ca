/*
 * Registers the single SettingsManager held by SettingsManagerContainer as a singleton, so every
 * resolve returns that same object.
 */
using Galdelin.Kiosk.Modules.SettingsConfig;
using Microsoft.Extensions.DependencyInjection;

namespace Galdelin.Kiosk.Modules.SettingsConfig
{
    public static class Bootstrap
    {
        public static IServiceCollection AddSettings(this IServiceCollection services)
        {
            #region Register Services
            services.AddSingleton(SettingsManagerContainer.SettingsManager);
            #endregion Register Services

            return services;
        }
    }
}
