/*
 * Registers the advertisement player, playlist service and banner provider as shared single
 * instances, and adds the MediatR handlers of the player's classes.
 */
using Galdelin.Kiosk.AdvertisementPlayer.Services;
using Galdelin.Kiosk.AdvertisementPlayer.Services.Ads;
using Galdelin.Kiosk.Interfaces.AfterStartTasks;
using Galdelin.Kiosk.Modules.MediatR;
using Interfaces;
using Microsoft.Extensions.DependencyInjection;
using System.Linq;
using System.Reflection;

namespace Galdelin.Kiosk.Modules.StartTasks
{
    public static partial class Bootstrap
    {
        public static IServiceCollection AddAdvertisementPlayer(this IServiceCollection services)
        {
            services.AddSingleton<AdPlayer>();
            // The factory returns the already registered AdPlayer, so the start task is the same
            // instance as the one resolved directly.
            services.AddSingleton<IAsyncAfterHostStartTask>(sp => sp.GetRequiredService<AdPlayer>());
            services.AddSingleton<PlayListService>();

            services.AddSingleton<AdProvider>();
            // Both interface registrations resolve the one concrete AdProvider, so the instance
            // that loads on start is the one that serves banners.
            services.AddSingleton<IAdProvider>(sp => sp.GetRequiredService<AdProvider>());
            services.AddSingleton<IAsyncAfterHostStartTask>(sp => sp.GetRequiredService<AdProvider>());

            // In one assembly with the other parts: this part's own handlers only, so that another
            // part's class is scanned once its registration is in (AddSystemTasks, AddMediatR).
            services.AddMediatRHandlers(typeof(AdPlayer).Assembly.ExportedTypes
                .Where(t => t.Namespace?.StartsWith(typeof(AdPlayer).Namespace) == true)
                .Select(t => t.GetTypeInfo()).Where(t => t.IsClass && !t.IsAbstract));

            return services;
        }
    }
}
