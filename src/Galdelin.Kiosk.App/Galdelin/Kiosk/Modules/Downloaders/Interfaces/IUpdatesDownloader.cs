/*
 * BaseUpdatesDownloader implements this contract. It exposes the app name, the update entry point,
 * lookups for the current, script-recorded and stable versions, and the runtime config fetch and
 * check that run before files are downloaded.
 */
using Galdelin.Kiosk.Common.RuntimeData;

namespace Galdelin.Kiosk.Modules.Downloaders.Interfaces
{
    public interface IUpdatesDownloader
    {
        string AppName { get; }
        Task<bool> TryDownloadUpdatesAsync(Version version, CancellationToken cancellationToken);
        Task<Version> GetStableVersion(CancellationToken cancellationToken);
        Version GetCurrentVersion();
        Version GetVersionFromScript(string scriptFile = null);
        Task<RuntimeConfig> GetStableVersionRuntimeConfigAsync(Version stableVersion, CancellationToken cancellationToken);
        Task CheckRuntime(Version stableVersion, CancellationToken cancellationToken = default);
    }
}
