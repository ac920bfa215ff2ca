/*
 * Downloads content files named by relative path into the configured content folder, verifying
 * each one against its expected hash. DownloadAllAsync starts one task per non-null item, gated to
 * five at a time, and each task calls DownloadSafeAsync, which logs failures instead of throwing.
 * DownloadAsync(Content) rejects paths that resolve outside the content folder, skips files whose
 * local hash already matches, streams the file through the private overload, and re-checks the
 * hash. The same trimmed path serves both as the HTTP request URI and as the subpath under
 * ContentPath.
 */
using System.Net.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Utilities.ExtensionHelpers;
using Galdelin.Kiosk.Common;
using Galdelin.Kiosk.Data.Model.Services;
using Galdelin.Kiosk.Modules.Downloaders.Interfaces;
using Galdelin.Kiosk.Utilities;

namespace Galdelin.Kiosk.Modules.Downloaders.Implementations;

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

    public async Task DownloadAsync(Content? content, CancellationToken cancellationToken)
    {
        if (content is null)
            return;

        // Leading slashes are trimmed so Path.Combine does not treat the path as rooted and drop
        // ContentPath: "/img/a.png" becomes "img/a.png" and joins to ContentPath/img/a.png.
        var contentPath = content.Path.TrimStart('/');
        var localPath = Path.Combine(_appOptions.Value.ContentPath, contentPath);

        // Paths such as "../x" that climb out of the content folder are refused before anything is
        // written.
        if (!IsInsideContentFolder(localPath))
            throw new Exception("Шлях для файла " + contentPath + " виходить за межі теки контенту.");
        
        if (File.Exists(localPath) && Cryptography.CheckFileHash(localPath, content.Hash)) 
            return;
        
        await DownloadAsync(contentPath, localPath, cancellationToken);

        // A file that fails this check stays on disk, and the next call downloads it again because
        // its hash still won't match.
        if (!Cryptography.CheckFileHash(localPath, content.Hash)) 
            throw new Exception("Хеш для файла  " + contentPath + " не совпадает.");
    }
    
    public async Task DownloadSafeAsync(Content? content, CancellationToken cancellationToken)
    {
        try
        {
            await DownloadAsync(content, cancellationToken);
        }
        catch (Exception e)
        {
            _logger.LogError(e, e.Message);
        }
    }

    public async Task DownloadAllAsync(IEnumerable<Content?> contents, CancellationToken cancellationToken)
    {
        var totalCount = contents.SafeCount();
        
        if (totalCount == 0)
            return;

        var tasks = new List<Task>();
        // Every item still gets its own Task.Run, but at most five of them run DownloadSafeAsync
        // at the same time.
        var semaphore = new SemaphoreSlim(5); // ✅ Обмеження до 5 одночасних завдань

        foreach (var content in contents)
        {
            if (content is not null)
            {
                tasks.Add(Task.Run(async () =>
                {
                    await semaphore.WaitAsync(cancellationToken);
                    await DownloadSafeAsync(content, cancellationToken);
                    semaphore.Release();
                }, cancellationToken));
            }
        }

        // Per-item errors are logged inside DownloadSafeAsync, so they do not fault this wait.
        await Task.WhenAll(tasks);
    }

    private bool IsInsideContentFolder(string localPath)
    {
        var basePath = _appOptions.Value.ContentPath;
        // An empty or null ContentPath is treated as the current directory.
        var fullBase = Path.GetFullPath(string.IsNullOrEmpty(basePath) ? "." : basePath);
        // The trailing separator stops a sibling such as "/data/content2" from passing the prefix
        // test for "/data/content". The ordinal comparison is case-sensitive.
        fullBase = Path.TrimEndingDirectorySeparator(fullBase) + Path.DirectorySeparatorChar;
        var fullPath = Path.GetFullPath(localPath);
        return fullPath.StartsWith(fullBase, StringComparison.Ordinal);
    }

    private async Task DownloadAsync(string contentUrl, string localPath, CancellationToken cancellationToken)
    {
        var directoryPath = Path.GetDirectoryName(localPath);
        if (!Directory.Exists(directoryPath))
            Directory.CreateDirectory(directoryPath!);

        await using var stream = await _httpClient.GetStreamAsync(contentUrl, cancellationToken);
        
        // FileMode.Create truncates any existing file, so a stale copy is overwritten rather than
        // appended to.
        await using var outputStream = new FileStream(localPath, FileMode.Create, FileAccess.Write);
        
        await stream.CopyToAsync(outputStream, cancellationToken);
    }
}
