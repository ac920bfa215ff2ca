/*
 * Fetches content files over HTTP into a local content folder, and skips any file whose existing
 * copy already passes the hash check. The public DownloadAsync resolves and checks the local path,
 * checks the hash, calls the private stream download, and then checks the hash again.
 * DownloadSafeAsync wraps it so that errors are only logged. DownloadAllAsync runs that wrapper
 * for many items, with at most five running at once.
 */
using Galdelin.Kiosk.Common;
using Galdelin.Kiosk.Data.Model.Services;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.Net.Http;
using Utilities.ExtensionHelpers;

namespace Galdelin.Kiosk.Modules.Downloaders
{
    public class ContentDownloader : IContentDownloader
    {
        private readonly HttpClient _httpClient;
        private readonly IOptions<AppOptions> _appOptions;
        private readonly ILogger<ContentDownloader> _logger;
        
        public ContentDownloader(HttpClient httpClient, IOptions<AppOptions> appOptions, ILogger<ContentDownloader> logger)
        {
            _httpClient = httpClient;
            _appOptions = appOptions;
            _logger = logger;
        }
        
        /// <summary>
        /// Null content is ignored. A path that resolves outside the content root throws before any
        /// network or disk access. A download whose hash still does not match afterwards throws,
        /// and the mismatched file stays on disk.
        /// </summary>
        public async Task DownloadAsync(Content content, CancellationToken cancellationToken)
        {
            if (content == null)
                return;

            // The leading slash is stripped so that Path.Combine treats the path as relative; a
            // rooted path would otherwise replace contentRoot entirely.
            string contentPath = content.Path.TrimStart('/');
            string contentRoot = Path.GetFullPath(_appOptions.Value.ContentPath);
            string localPath = Path.GetFullPath(Path.Combine(contentRoot, contentPath));
            // Example: root C:\Content with path ../app.exe resolves to C:\app.exe, which lacks
            // the C:\Content\ prefix, so the method throws. Appending the separator also rejects
            // sibling folders such as C:\ContentOld.
            if (!localPath.StartsWith(contentRoot.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.Ordinal))
                throw new Exception($"Недопустимый путь к файлу {contentPath}.");

            if (File.Exists(localPath))
            {
                if (Utilities.Cryptography.CheckFileHash(localPath, content.Hash))
                    return;
            }

            await DownloadAsync(contentPath, localPath, cancellationToken);

            if (!Utilities.Cryptography.CheckFileHash(localPath, content.Hash))
                throw new Exception($"Хеш для файла  {contentPath} не совпадает.");
        }

        public async Task DownloadSafeAsync(Content content, CancellationToken cancellationToken)
        {
            try
            {
                await DownloadAsync(content, cancellationToken);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, ex.Message);
            }
        }

        /// <summary>
        /// Null items are skipped. Each item's exceptions are logged inside DownloadSafeAsync, so
        /// one failing item does not stop the others.
        /// </summary>
        public async Task DownloadAllAsync(IEnumerable<Content> contents, CancellationToken cancellationToken)
        {
            var c = contents.SafeCount();
            if (c == 0)
                return;
            List<Task> tasks = [];
            var semaphore = new SemaphoreSlim(5);
            foreach (var content in contents)
            {
                if(content != null)
                {
                    Task downloadTask = Task.Run(async () =>
                    {
                        await semaphore.WaitAsync(cancellationToken);
                        await DownloadSafeAsync(content, cancellationToken);
                        semaphore.Release();
                    }, cancellationToken);
                    tasks.Add(downloadTask);
                }
            }
            await Task.WhenAll(tasks);
        }

        /// <summary>
        /// contentUrl is the relative content path, so it is resolved against the HttpClient's base
        /// address. FileMode.Create overwrites any existing file at localPath.
        /// </summary>
        private async Task DownloadAsync(string contentUrl, string localPath, CancellationToken cancellationToken)
        {
            string? directory = Path.GetDirectoryName(localPath);
            if (!Directory.Exists(directory))
                Directory.CreateDirectory(directory!);

            await using var stream = await _httpClient.GetStreamAsync(contentUrl, cancellationToken);
            await using var outputStream = new FileStream(localPath, FileMode.Create, FileAccess.Write);
            await stream.CopyToAsync(outputStream, cancellationToken);
        }
    }
}
