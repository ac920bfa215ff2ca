/*
 * Wraps the watchdog IPC client for reading its version and pausing it, so that failures never
 * reach callers. The version comes from the live client when it answers, and from the updates
 * downloader's script otherwise. Cancellation is swallowed silently, and any other error is logged
 * before falling back or returning.
 */
using Galdelin.Kiosk.Common.Interfaces.Watchdog;
using Galdelin.Kiosk.Ipc.Interfaces.Clients;
using Galdelin.Kiosk.Modules.Downloaders.Interfaces;
using Microsoft.Extensions.Logging;

namespace Galdelin.Kiosk.App.BlazorApp.Services.Implementations
{
    public class WatchdogService : IWatchdogService
    {
        private readonly ILogger<WatchdogService> _logger;
        private readonly IWatchdogClient _watchdogClient;
        private readonly IWatchdogAppUpdatesDownloader _watchdogAppUpdatesDownloader;

        public WatchdogService(
            ILogger<WatchdogService> logger,
            IWatchdogClient watchdogClient,
            IWatchdogAppUpdatesDownloader watchdogAppUpdatesDownloader)
        {
            _logger = logger;
            _watchdogClient = watchdogClient;
            _watchdogAppUpdatesDownloader = watchdogAppUpdatesDownloader;
        }

        /// <summary>
        /// Returns a live version with an " (online)" suffix, for example "1.2.3" becomes "1.2.3
        /// (online)". If the client returns null, throws or is cancelled, it falls back to the
        /// script version with " (from script)", or returns null when neither is available.
        /// </summary>
        public async Task<string> GetVersionAsync(CancellationToken token = default)
        {
            try
            {
                string onlineVersion = await _watchdogClient.GetVersionAsync(token);
                if (onlineVersion != null)
                    return onlineVersion + " (online)";
            }
            catch (OperationCanceledException)
            {

            }
            catch (Exception ex)
            {
                _logger.LogError(ex, ex.Message);
            }
            Version version = _watchdogAppUpdatesDownloader.GetVersionFromScript();
            return version != null ? version + " (from script)" : null;
        }

        public async Task PauseWatchdogAsync(CancellationToken token = default)
        {
            try
            {
                // The response text is only logged; the caller gets no success flag, and client
                // errors end here.
                string response = await _watchdogClient.PauseWatchdogAsync(token);
                _logger.LogInformation("PauseWatchdog response: {response}", response);
            }
            catch (OperationCanceledException)
            {

            }
            catch (Exception ex)
            {
                _logger.LogError(ex, ex.Message);
            }
        }
    }
}
