/*
 * Contract for fetching content items: a single download that throws, a variant that logs errors
 * instead, and a bulk download.
 */
using Galdelin.Kiosk.Data.Model.Services;

namespace Galdelin.Kiosk.Modules.Downloaders
{
    public interface IContentDownloader
    {
        Task DownloadAllAsync(IEnumerable<Content> contents, CancellationToken cancellationToken);
        Task DownloadAsync(Content content, CancellationToken cancellationToken);
        Task DownloadSafeAsync(Content content, CancellationToken cancellationToken);
    }
}
