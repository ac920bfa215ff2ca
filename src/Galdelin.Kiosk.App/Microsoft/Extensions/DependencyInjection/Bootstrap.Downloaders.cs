/*
 * Registers the downloaders: three typed HttpClients, of which only the content downloader gets a
 * base address here, plus a singleton runtime installer.
 */
using System;
using Galdelin.Kiosk.Modules.Downloaders.Implementations;
using Galdelin.Kiosk.Modules.Downloaders.Implementations.Installers;
using Galdelin.Kiosk.Modules.Downloaders.Interfaces;
using Galdelin.Kiosk.Modules.Downloaders.Interfaces.Installers;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Galdelin.Kiosk.Common;

namespace Microsoft.Extensions.DependencyInjection
{
    public static partial class Bootstrap
    {
        public static IServiceCollection AddDownloaders(this IServiceCollection services)
        {
            services.AddHttpClient<IContentDownloader, ContentDownloader>((IServiceProvider provider, HttpClient client) =>
            {
                // Runs each time the typed client is created. A null ContentUrl falls back to the
                // fixed address, whose trailing slash keeps its last segment when relative paths
                // are resolved against it.
                client.BaseAddress = new Uri(provider.GetRequiredService<IOptions<AppOptions>>().Value.ContentUrl ?? "http://content.example/images/");
            });
            services.AddHttpClient<IKioskAppUpdatesDownloader, KioskAppUpdatesDownloader>();
            services.AddHttpClient<IWatchdogAppUpdatesDownloader, WatchdogAppUpdatesDownloader>();
            services.AddSingleton<IRuntimeInstaller, DotnetRuntimeInstaller>();
            return services;
        }
    }
}
