/*
 * Update downloader for the kiosk application itself, which reuses BaseUpdatesDownloader with the
 * kiosk's options and the name "Galdelin.Kiosk.App".
 */
using System.Net.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Galdelin.Kiosk.Common.Options;
using Galdelin.Kiosk.Modules.Downloaders.Implementations.Base;
using Galdelin.Kiosk.Modules.Downloaders.Interfaces;
using Galdelin.Kiosk.Modules.Downloaders.Interfaces.Installers;

namespace Galdelin.Kiosk.Modules.Downloaders.Implementations;

public class KioskAppUpdatesDownloader : BaseUpdatesDownloader, IKioskAppUpdatesDownloader
{
    public override string AppName => "Galdelin.Kiosk.App";
    
    public KioskAppUpdatesDownloader(HttpClient httpClient, 
        IOptions<KioskAppOptions> appOptions, 
        IOptions<AppUpdateOptions> appUpdateOptions, 
        ILogger<KioskAppUpdatesDownloader> logger, IRuntimeInstaller runtimeInstaller) 
        : base(httpClient, appOptions, appUpdateOptions, logger, runtimeInstaller)
    {
        // Assigned after the base constructor has run, so later relative requests resolve against
        // KioskAppUpdateUrl. The Uri constructor throws if that setting is not an absolute URI.
        httpClient.BaseAddress = new Uri(appUpdateOptions.Value.KioskAppUpdateUrl);
    }
}
