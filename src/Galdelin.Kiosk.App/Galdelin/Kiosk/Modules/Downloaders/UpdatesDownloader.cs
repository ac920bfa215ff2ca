/*
 * Downloads an application version into AppPath/{version} as listed in that version's server
 * manifest at {version}/{version}.json. Before downloading a file, it looks for an identical local
 * file, matched by name, byte size and a Base64 SHA-1 hash. It searches first in the running
 * version's folder, as listed in its local manifest, and then anywhere under AppPath. Each
 * downloaded file is checked against the manifest's size and hash. Only when every item succeeds
 * is the manifest saved as AppPath/{version}/{version}.json. GetManifestItems reads that same
 * layout for the running version, which lets a later update reuse these files.
 */
using Galdelin.Kiosk.Common;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Galdelin.Kiosk.MSBuildTasks;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace Galdelin.Kiosk.Modules.Downloaders
{
    public class UpdatesDownloader : IUpdatesDownloader
    {
        private readonly HttpClient _httpClient;
        private readonly IOptions<AppOptions> _appOptions;
        private readonly ILogger<UpdatesDownloader> _logger;

        public UpdatesDownloader(HttpClient httpClient,
                                 IOptions<AppOptions> appOptions,
                                 ILogger<UpdatesDownloader> logger)
        {
            _httpClient = httpClient;
            _appOptions = appOptions;
            _logger = logger;
        }

        /// <summary>
        /// Returns false when no manifest can be fetched, when any file fails, or when any
        /// exception escapes. It returns true only after TryDownloadFilesAsync reports that all
        /// files are in place.
        /// </summary>
        public async Task<bool> TryDownloadUpdatesAsync(Version newVersion, CancellationToken cancellationToken)
        {
            try
            {
                _logger.LogInformation($"Поиск обновления для версии {newVersion}");
                var isUpdateAvailable = await IsUpdateAvailableAsync(newVersion, cancellationToken);
                if (!isUpdateAvailable)
                {
                    _logger.LogInformation($"Обновление для версии {newVersion} не найдено");
                    return false;
                }
                return await TryDownloadFilesAsync(newVersion, cancellationToken);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// The running program's version, read from the entry assembly. It names the local folder
        /// whose files may be reused.
        /// </summary>
        private Version GetCurrentVersion()
        {
            return Assembly.GetEntryAssembly().GetName().Version;
        }

        private string GetUrl(Version version, string fileName)
        {
            return $"{version}/{fileName}";
        }

        private async Task DownloadFileAsync(string fileUrl, string destFilePath, CancellationToken cancellationToken)
        {
            EnsureDirectoryForFile(destFilePath);
            await using var file = File.Create(destFilePath);
            await using Stream httpStream = await _httpClient.GetStreamAsync(fileUrl, cancellationToken);
            await httpStream.CopyToAsync(file, cancellationToken);
            return;
        }

        private async Task<byte[]> GetBytesAsync(string url, CancellationToken cancellationToken)
        {
            var file = await _httpClient.GetByteArrayAsync(url, cancellationToken);
            return file;
        }

        private async Task<string> GetVersionManifest(Version version, CancellationToken cancellationToken)
        {
            string href = $"{version}.json";
            byte[] bytes = await GetBytesAsync(GetUrl(version, href), cancellationToken);
            return Encoding.UTF8.GetString(bytes);
        }

        /// <summary>
        /// Reads StableVersion.txt at the base address. Text that Version.TryParse rejects gives
        /// null. HTTP errors are not caught here, so they reach the caller.
        /// </summary>
        public async Task<Version?> GetStableVersion(CancellationToken cancellationToken)
        {
            var href = "StableVersion.txt";
            byte[] bytes = await GetBytesAsync(href, cancellationToken);
            var str = Encoding.UTF8.GetString(bytes);
            return Version.TryParse(str, out var version) ? version : null;
        }

        /// <summary>
        /// Any failure to fetch the manifest, such as an HTTP error status, counts as "no update".
        /// An empty manifest body also counts as "no update".
        /// </summary>
        private async Task<bool> IsUpdateAvailableAsync(Version version, CancellationToken cancellationToken)
        {
            try
            {
                var metadata = await GetVersionManifest(version, cancellationToken);
                return !string.IsNullOrEmpty(metadata);
            }
            catch (Exception)
            {
                return false;
            }
        }


        /// <summary>
        /// Returns null when the running version has no saved manifest. Files found through it are
        /// looked up under AppPath/{current version}.
        /// </summary>
        private List<ManifestItem>? GetManifestItems()
        {
            var version = GetCurrentVersion();
            string strVersion = version.ToString();
            var destPath = Path.GetFullPath(_appOptions.Value.AppPath);
            var localManifest = Path.Combine(destPath, strVersion, strVersion + ".json");
            if (File.Exists(localManifest))
            {
                var content = File.ReadAllText(localManifest);
                return JsonConvert.DeserializeObject<List<ManifestItem>>(content);
            }
            return default;
        }

        private async Task<bool> TryDownloadFilesAsync(Version version, CancellationToken cancellationToken)
        {
            // The success flag is cleared by any item that throws. The loop still goes on, so the
            // remaining files are attempted and each failure is logged.
            _logger.LogInformation("Начало загрузки обновления до версии {Version}", version);
            bool success = true;
            var manifest = await GetVersionManifest(version, cancellationToken);
            var items = JsonConvert.DeserializeObject<List<ManifestItem>>(manifest);
            var destPath = Path.Combine(_appOptions.Value.AppPath, version.ToString());
            // Counts only bytes actually downloaded. Files skipped or copied from local folders
            // add nothing.
            long downloadedFilesSize = 0;
            var currentManifest = GetManifestItems();
            foreach (var item in items)
            {
                try
                {
                    var fullFileName = item.FileName;
                    var fileName = Path.GetFileName(fullFileName);
                    var fileHash = item.FileHash;
                    var fileSize = item.FileSize;
                    var destFilePath = Path.Combine(destPath, fullFileName).NormalizePath();

                    // The size is compared first, so the costlier hash is computed only for a file
                    // of the right length.
                    bool fileExist = File.Exists(destFilePath) && fileSize == ComputeSize(destFilePath);
                    if (fileExist && fileHash.Equals(await ComputeHash(destFilePath, cancellationToken)))
                    {
                        continue;
                    }

                    // The directory must exist before either File.Copy or the download writes into
                    // it.
                    EnsureDirectoryForFile(destFilePath);

                    string findedFile = await TryFindFileFromManifestAsync(fileName, fileHash, fileSize, currentManifest, cancellationToken);
                    if (!string.IsNullOrEmpty(findedFile))
                    {
                        try
                        {
                            _logger.LogInformation($"Файл {fileName} знайдено в поточній версії копіюємо його.");
                            // A failed copy is logged and falls through to a normal download of
                            // the same file.
                            File.Copy(findedFile, destFilePath, overwrite: true);
                            continue;
                        }
                        catch (Exception e)
                        {
                            _logger.LogError(e, $"Ошибка при копировании файла {findedFile} в {destFilePath}");
                        }
                    }

                    _logger.LogInformation($"Начало загрузки файла {fullFileName}");
                    string fileUrl = GetUrl(version, fullFileName);
                    await DownloadFileAsync(fileUrl, destFilePath, cancellationToken);
                    long fileOutputSize = ComputeSize(destFilePath);
                    downloadedFilesSize += fileOutputSize;
                    _logger.LogInformation($"Файл {fullFileName} загружен. Загружено {fileOutputSize} байт");

                    // Size and hash failures throw into the item's catch below. That marks the
                    // whole update unsuccessful but leaves the file on disk for the next attempt
                    // to re-check.
                    if (fileSize != fileOutputSize)
                        throw new Exception($"Размер загруженного файла не совпадает ({fileSize} != {fileOutputSize})");

                    string downloadedFileHash = await ComputeHash(destFilePath, cancellationToken);
                    if (fileHash != downloadedFileHash)
                        throw new Exception($"Хеш загруженного файла не совпадает ({fileHash} != {downloadedFileHash})");
                }
                catch (Exception ex)
                {
                    _logger.LogError("Ошибка. " + item.FileName + ": " + ex.Message);
                    success = false;
                }
            }

            // The manifest is written only after every item succeeded, so a partial folder never
            // carries a manifest. A failed write is logged but still returns true.
            if (success)
            {
                try
                {
                    await File.WriteAllTextAsync(Path.Combine(destPath, version.ToString() + ".json"), manifest);
                }
                catch(Exception ex)
                {
                    _logger.LogError(ex, "Помилка при збереженні маніфесту");
                }
                _logger.LogInformation("Загрузка обновления до версии {Version} успешна. Загружено {FilesSize} байт", version, downloadedFilesSize);
            }
            else
            {
                _logger.LogWarning("Загрузка обновлениия до версии {Version} не успешна", version);
            }
            return success;
        }

        /// <summary>
        /// First tries the running version's manifest entry with the same file name, ignoring case
        /// and directory, at its listed path in the current version folder. If that file is missing
        /// or differs in size or hash, it falls back to searching all of AppPath.
        /// </summary>
        private async Task<string> TryFindFileFromManifestAsync(string fileName, string fileHash, long fileSize, List<ManifestItem>? manifestItems, CancellationToken cancellationToken)
        {
            if (manifestItems?.Any() == true)
            {
                var manifestItem = manifestItems.FirstOrDefault(m => Path.GetFileName(m.FileName).Equals(fileName, StringComparison.InvariantCultureIgnoreCase));
                if (manifestItem != null)
                {
                    var version = GetCurrentVersion();
                    string candidatePath = Path.Combine(_appOptions.Value.AppPath, version.ToString(), manifestItem.FileName);
                    if (File.Exists(candidatePath)
                        && fileSize == ComputeSize(candidatePath)
                        && fileHash.Equals(await ComputeHash(candidatePath, cancellationToken)))
                    {
                        return candidatePath;
                    }
                }
            }
            var findedFile = await TryFindFileAsync(fileName, fileHash, fileSize, cancellationToken);
            return findedFile;
        }

        private async Task<string> TryFindFileAsync(string fileName, string fileHash, long fileSize, CancellationToken cancellationToken)
        {
            // fileName is used as the search pattern over every subdirectory of AppPath, including
            // version folders other than the current one. The exact name is rechecked below
            // because a search pattern can match more loosely than an exact name.
            var files = Directory.GetFiles(_appOptions.Value.AppPath, fileName, SearchOption.AllDirectories);
            foreach (var file in files)
            {
                if (Path.GetFileName(file).Equals(fileName, StringComparison.InvariantCultureIgnoreCase) 
                    && fileSize == ComputeSize(file)
                    && fileHash.Equals(await ComputeHash(file, cancellationToken)))
                {
                    return file;
                }
            }
            // An empty string means that no matching copy exists, and the caller then downloads
            // the file.
            return string.Empty;
        }

        /// <summary>
        /// Returns the SHA-1 digest as Base64. Manifest FileHash values must use the same form,
        /// because they are compared as exact strings.
        /// </summary>
        private static async Task<string> ComputeHash(string filename, CancellationToken cancellationToken)
        {
            using (var sha = SHA1.Create())
            {
                await using var stream = File.OpenRead(filename);
                var hash = await sha.ComputeHashAsync(stream, cancellationToken);
                return Convert.ToBase64String(hash);
            }
        }

        /// <summary>
        /// File length in bytes, compared with the manifest's FileSize.
        /// </summary>
        private static long ComputeSize(string filename)
        {
            return new FileInfo(filename).Length;
        }

        /// <summary>
        /// Creates any missing parent directories. It does nothing when the path has no directory
        /// part.
        /// </summary>
        public static void EnsureDirectoryForFile(string filePath)
        {
            string? directory = Path.GetDirectoryName(filePath);

            if (!string.IsNullOrEmpty(directory))
                Directory.CreateDirectory(directory);
        }
    }
}
