/*
 * Update downloader for the watchdog application. It reuses BaseUpdatesDownloader with the
 * watchdog's options, reports the application name "Watchdog", and points its HttpClient at a
 * separate update address.
 */
using System.Net.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Galdelin.Kiosk.Common.Options;
using Galdelin.Kiosk.Modules.Downloaders.Implementations.Base;
using Galdelin.Kiosk.Modules.Downloaders.Implementations.Installers;
using Galdelin.Kiosk.Modules.Downloaders.Interfaces;
using Galdelin.Kiosk.Modules.Downloaders.Interfaces.Installers;

namespace Galdelin.Kiosk.Modules.Downloaders.Implementations;

public class WatchdogAppUpdatesDownloader : BaseUpdatesDownloader, IWatchdogAppUpdatesDownloader
{
    public override string AppName => "Watchdog";

    public WatchdogAppUpdatesDownloader(HttpClient httpClient, 
        IOptions<WatchdogOptions> appOptions, 
        IOptions<AppUpdateOptions> appUpdateOptions, 
        ILogger<WatchdogAppUpdatesDownloader> logger, IRuntimeInstaller runtimeInstaller) 
        : base(httpClient, appOptions, appUpdateOptions, logger, runtimeInstaller)
    {
        // Set after the base constructor has run, so later relative requests resolve against
        // WatchdogAppUpdateUrl. The Uri constructor throws if that setting is not an absolute URI.
        httpClient.BaseAddress = new Uri(appUpdateOptions.Value.WatchdogAppUpdateUrl);
    }
}
