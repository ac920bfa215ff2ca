/*
 * Contract for fetching an application version's files and reading the published stable version
 * number.
 */
namespace Galdelin.Kiosk.Modules.Downloaders
{
    public interface IUpdatesDownloader
    {
        Task<bool> TryDownloadUpdatesAsync(Version version, CancellationToken cancellationToken);
        Task<Version?> GetStableVersion(CancellationToken cancellationToken);
    }
}
