/*
 * Downloads a new app version into its own folder under the configured app path, working from a
 * JSON manifest that lists each file with its size and SHA-1 hash. TryDownloadUpdatesAsync drives
 * the process: it checks that the version's manifest can be fetched, trims old version folders
 * through VersionCleaner, and has IRuntimeInstaller ensure the frameworks listed in that version's
 * runtimeconfig.json. It then processes each file. A file is skipped if it is already present and
 * matching, copied if a matching copy exists in the current version or elsewhere under the app
 * path, and downloaded and verified otherwise. The current version is read lazily and cached in
 * _currentVersion. The manifest is written into the new folder only after every file succeeds, and
 * it is later read back from there by GetManifestItems.
 */
using Galdelin.Kiosk.Common;
using Galdelin.Kiosk.Common.Options;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Galdelin.Kiosk.MSBuildTasks;
using Galdelin.Kiosk.Utilities;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Galdelin.Kiosk.Modules.Downloaders.Implementations.Base
{
    /// <summary>
    /// Subclasses supply AppName. It decides whether the entry assembly's version counts as the
    /// current version, and it names the runtimeconfig file. Subclasses may also override
    /// KeepVersions and any virtual step.
    /// </summary>
    public abstract class BaseUpdatesDownloader : Interfaces.IUpdatesDownloader
    {
        public abstract string AppName { get; }

        /// <summary>
        /// Every address passed to this client is relative, such as "StableVersion.txt" or
        /// "version/file", so it resolves against the client's base address.
        /// </summary>
        protected readonly HttpClient HttpClient;
        protected readonly IOptions<AppOptions> AppOptions;
        protected readonly IOptions<AppUpdateOptions> AppUpdateOptions;
        protected readonly ILogger<BaseUpdatesDownloader> Logger;
        protected readonly Interfaces.Installers.IRuntimeInstaller RuntimeInstaller;
        protected readonly VersionCleaner VersionCleaner;

        /// <summary>
        /// Cache for CurrentVersion; null means not yet known, so a failed lookup, such as a
        /// missing start script, is retried on each access.
        /// </summary>
        private Version _currentVersion;
        /// <summary>
        /// This is read from the base constructor, so an override runs before the subclass
        /// constructor body and must not rely on fields that body assigns.
        /// </summary>
        public virtual int KeepVersions => 3;

        /// <summary>
        /// Returns current app version
        /// </summary>
        public Version CurrentVersion
        {
            get
            {
                if (_currentVersion != null) return _currentVersion;

                // GetCurrentVersion also assigns the field itself; this assignment keeps the
                // getter correct for overrides that do not.
                _currentVersion = GetCurrentVersion();
                return _currentVersion;
            }
        }

        public BaseUpdatesDownloader(
            HttpClient httpClient,
            IOptions<AppOptions> appOptions,
            IOptions<AppUpdateOptions> appUpdateOptions,
            ILogger<BaseUpdatesDownloader> logger,
            Interfaces.Installers.IRuntimeInstaller runtimeInstaller)
        {
            HttpClient = httpClient;
            AppOptions = appOptions;
            AppUpdateOptions = appUpdateOptions;
            Logger = logger;
            RuntimeInstaller = runtimeInstaller;
            // Reads the virtual KeepVersions during construction, so the cleaner uses whatever the
            // most derived override returns at this point.
            VersionCleaner = new VersionCleaner(AppOptions.Value.AppPath, KeepVersions);
        }

        /// <summary>
        /// Asynchronously downloads the update files for the specified version.
        /// </summary>
        /// <param name="newVersion">The version to download updates for.</param>
        /// <param name="cancellationToken">A cancellation token that can be used to cancel the operation.</param>
        /// <returns>True if the update was successfully downloaded, false otherwise.</returns>
        public async Task<bool> TryDownloadUpdatesAsync(Version newVersion, CancellationToken cancellationToken)
        {
            try
            {
                Logger.LogInformation($"Поиск обновления для версии {newVersion}");
                var updateAvailable = await IsUpdateAvailableAsync(newVersion, cancellationToken);
                if (!updateAvailable)
                {
                    Logger.LogInformation($"Обновление для версии {newVersion} не найдено");
                    return false;
                }
                // Cleanup runs only after an update is confirmed, so nothing is removed when no
                // new version exists. A cleanup failure is logged inside CleanOldVersions and does
                // not stop the update.
                await CleanOldVersions(KeepVersions, cancellationToken);
                // Throws when the runtimeconfig is missing or lists no parseable framework
                // version, and the catch below turns that into false before any file is fetched.
                await CheckRuntime(newVersion);
                return await TryDownloadFilesAsync(newVersion, cancellationToken);
            }
            catch (Exception ex)
            {
                // Every exception, including cancellation, ends here as false, so callers never
                // see exceptions from this method.
                Logger.LogError(ex, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Get app current version
        /// </summary>
        /// <returns></returns>
        public virtual Version GetCurrentVersion()
        {
            var assembly = Assembly.GetEntryAssembly();
            var assemblyName = assembly.GetName();
            // When the running process is the app itself, its assembly version is current;
            // otherwise the version comes from the start script, which may yield null.
            if (assemblyName.Name == AppName)
            {
                return _currentVersion = assemblyName.Version;
            }
            return _currentVersion = GetVersionFromScript();
        }

        /// <summary>
        /// Get url to download file
        /// </summary>
        /// <param name="version"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        protected virtual string GetUrl(Version version, string fileName) => $"{version}/{fileName}";

        /// <summary>
        /// Method to actualy downloads file
        /// </summary>
        /// <param name="fileUrl"></param>
        /// <param name="destFilePath"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        protected virtual async Task DownloadFileAsync(string fileUrl, string destFilePath, CancellationToken cancellationToken)
        {
            // Creates missing subfolders first so File.Create does not fail for nested manifest
            // paths.
            EnsureDirectoryForFile(destFilePath);
            // The destination is created or truncated before the request, so a failed transfer
            // leaves a short file that the size and hash checks later reject.
            await using var file = File.Create(destFilePath);
            await using var stream = await HttpClient.GetStreamAsync(fileUrl, cancellationToken);
            await stream.CopyToAsync(file, cancellationToken);
            return;
        }

        /// <summary>
        /// Get bytes from url
        /// </summary>
        /// <param name="url"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        protected virtual async Task<byte[]> GetBytesAsync(string url, CancellationToken cancellationToken)
        {
            // GetByteArrayAsync throws on a non-success HTTP status, so callers see failures as
            // exceptions rather than empty data.
            var data = await HttpClient.GetByteArrayAsync(url, cancellationToken);
            return data;
        }

        /// <summary>
        /// Get version manifest (list of files, that should be downloaded)
        /// </summary>
        /// <param name="version"></param>
        /// <returns></returns>
        protected virtual async Task<string> GetVersionManifest(Version version, CancellationToken cancellationToken)
        {
            var manifestName = $"{version}.json";
            var bytes = await GetBytesAsync(GetUrl(version, manifestName), cancellationToken);
            return Encoding.UTF8.GetString(bytes);
        }

        /// <summary>
        /// Get stable version
        /// </summary>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public virtual async Task<Version> GetStableVersion(CancellationToken cancellationToken)
        {
            const string dataFileName = "StableVersion.txt";
            var bytes = await GetBytesAsync(dataFileName, cancellationToken);
            string json = Encoding.UTF8.GetString(bytes);
            // Returns null instead of throwing when the text is not a valid version.
            var result = Version.TryParse(json, out var stableVersion) ? stableVersion : null;
            return result;
        }

        public virtual async Task<Common.RuntimeData.RuntimeConfig> GetStableVersionRuntimeConfigAsync(Version stableVersion, CancellationToken cancellationToken)
        {
            // Built directly rather than through GetUrl, so overriding GetUrl does not change
            // where the runtimeconfig is fetched from.
            var runtimeConfigFile = $"{stableVersion}/{AppName}.runtimeconfig.json";
            var bytes = await GetBytesAsync(runtimeConfigFile, cancellationToken);
            var json = Encoding.UTF8.GetString(bytes);
            var result = JsonConvert.DeserializeObject<Common.RuntimeData.RuntimeConfig>(json);
            return result;
        }
        public virtual async Task CheckRuntime(Version stableVersion, CancellationToken cancellationToken = default)
        {
            var runtimeConfig = await GetStableVersionRuntimeConfigAsync(stableVersion, cancellationToken);
            if (runtimeConfig == null)
            {
                throw new InvalidOperationException("Не вдалося отримати runtimeconfig.json, продовження оновлення неможливе.");
            }

            // Framework entries with unparseable versions are dropped, and the set removes
            // duplicates, so two frameworks both at 8.0.0 yield one entry.
            var versions = runtimeConfig.runtimeOptions.frameworks
                .Select(f => Version.TryParse(f.version, out var v) ? v : null)
                .Where(ver => ver != null)
                .ToHashSet();

            if (!versions.Any())
                throw new InvalidOperationException("У runtimeconfig.json не знайдено жодної версії framework.");

            await RuntimeInstaller.EnsureDependenciesAsync(versions, cancellationToken);
        }

        /// <summary>
        /// Check is update available
        /// </summary>
        /// <param name="version"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        protected virtual async Task<bool> IsUpdateAvailableAsync(Version version, CancellationToken cancellationToken)
        {
            // Any fetch failure, such as an HTTP error, a network error or cancellation, counts as
            // "no update", and so does an empty manifest. The manifest is fetched again in
            // TryDownloadFilesAsync.
            try
            {
                var manifest = await GetVersionManifest(version, cancellationToken);
                if (string.IsNullOrEmpty(manifest)) return false;
                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Get version files manifest 
        /// </summary>
        /// <returns></returns>
        protected virtual List<ManifestItem> GetManifestItems()
        {
            var version = CurrentVersion;
            var versionPath = version.ToString();
            var appPath = System.IO.Path.GetFullPath(AppOptions.Value.AppPath);
            // Reads "AppPath/current/current.json", the file TryDownloadFilesAsync writes once
            // that version downloads fully; a missing file gives null, which forces a full search
            // per file.
            var manifestFilePath = Path.Combine(appPath, versionPath, versionPath + ".json");
            if (File.Exists(manifestFilePath))
            {
                var currentManifestContent = File.ReadAllText(manifestFilePath);
                return JsonConvert.DeserializeObject<List<ManifestItem>>(currentManifestContent);
            }
            return null;
        }


        /// <summary>
        /// Try to download files
        /// </summary>
        /// <param name="version"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        protected virtual async Task<bool> TryDownloadFilesAsync(Version version, CancellationToken cancellationToken)
        {
            Logger.LogInformation("Начало загрузки обновления до версии {Version}", version);
            // Becomes false when any file fails, but the loop still processes the remaining files
            // so that as much as possible is already in place on the next attempt.
            var success = true;

            // Get files manifests
            var manifest = await GetVersionManifest(version, cancellationToken);
            List<ManifestItem> filesManifest = JsonConvert.DeserializeObject<List<ManifestItem>>(manifest);
            var destPath = Path.Combine(AppOptions.Value.AppPath, version.ToString());
            // Counts only bytes actually downloaded; skipped and copied files add nothing.
            long downloadedFilesSize = 0;

            // Get current manifest if available
            var currentManifest = GetManifestItems();

            // Download files
            foreach (var item in filesManifest)
            {
                try
                {
                    var fullFileName = item.FileName;
                    var fileName = System.IO.Path.GetFileName(fullFileName);
                    var fileHash = item.FileHash;
                    var fileSize = item.FileSize;
                    var destFilePath = PathHelper.NormalizePath(Path.Combine(destPath, fullFileName));
                    // File hash and size is equal, skip downloading
                    if (File.Exists(destFilePath) && fileSize == ComputeSize(destFilePath) && fileHash.Equals(await ComputeHash(destFilePath, cancellationToken)))
                    {
                        continue;
                    }

                    EnsureDirectoryForFile(destFilePath);
                    // Trying to find file in the current manifest
                    // If founded, no need to download file, we can just copy it
                    var foundedFilePath = await TryFindFileFromManifestAsync(fileName, fileHash, fileSize, currentManifest, cancellationToken);
                    if (!string.IsNullOrEmpty(foundedFilePath))
                    {
                        try
                        {
                            Logger.LogInformation($"Файл {fileName} знайдено в поточній версії копіюємо його.");
                            // If the copy fails, control falls through to a normal download of the
                            // same file.
                            File.Copy(foundedFilePath, destFilePath, true);
                            continue;
                        }
                        catch (Exception ex)
                        {
                            Logger.LogError(ex, $"Ошибка при копировании файла {foundedFilePath} в {destFilePath}");
                        }
                    }
                    Logger.LogInformation($"Начало загрузки файла {fullFileName}");

                    var downloadUrl = GetUrl(version, fullFileName);
                    await DownloadFileAsync(downloadUrl, destFilePath, cancellationToken);
                    var downloadedFileSize = ComputeSize(destFilePath);
                    downloadedFilesSize += downloadedFileSize;
                    Logger.LogInformation($"Файл {fullFileName} загружен. Загружено {downloadedFileSize} байт");
                    // For example, a manifest size of 1024 against 1000 bytes received throws,
                    // marks the run failed, and leaves the short file to be replaced on the next
                    // run.
                    if (fileSize != downloadedFileSize)
                        throw new Exception($"Размер загруженного файла не совпадает ({fileSize} != {downloadedFileSize})");

                    var downloadedFileHash = await ComputeHash(destFilePath, cancellationToken);
                    if (fileHash != downloadedFileHash)
                        throw new Exception($"Хеш загруженного файла не совпадает ({fileHash} != {downloadedFileHash})");
                }
                catch (Exception ex)
                {
                    Logger.LogError("Ошибка. " + item.FileName + ": " + ex.Message);
                    success = false;
                }
            }
            // The manifest is saved only on full success, and a failure to save it is only logged,
            // so the method still returns true.
            if (success)
            {
                try
                {
                    // Save manifest to new dir
                    await File.WriteAllTextAsync(Path.Combine(destPath, version.ToString() + ".json"), manifest);
                }
                catch (Exception ex)
                {
                    Logger.LogError(ex, "Помилка при збереженні маніфесту");
                }

                Logger.LogInformation("Загрузка обновления до версии {Version} успешна. Загружено {FilesSize} байт", version, downloadedFilesSize);
            }
            else
            {
                Logger.LogWarning("Загрузка обновлениия до версии {Version} не успешна", version);
            }
            return success;

        }

        /// <summary>
        /// Try to find file from manifest items
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="fileHash"></param>
        /// <param name="fileSize"></param>
        /// <param name="manifestItems"></param>
        /// <returns></returns>
        protected virtual async Task<string> TryFindFileFromManifestAsync(string fileName, string fileHash, long fileSize, List<ManifestItem> manifestItems, CancellationToken cancellationToken)
        {
            // A null or empty manifest goes straight to the app-wide search.
            if (manifestItems?.Any() == true)
            {
                // Matches by bare name, ignoring case; when several entries share a name in
                // different folders, only the first is checked here before the app-wide search.
                var foundedManifestItem = manifestItems.FirstOrDefault(m => Path.GetFileName(m.FileName).Equals(fileName, StringComparison.InvariantCultureIgnoreCase));
                if (foundedManifestItem != null)
                {
                    var currentVersion = CurrentVersion;
                    // Uses the manifest entry's relative path inside the current version's folder.
                    var candidatePath = Path.Combine(AppOptions.Value.AppPath, currentVersion.ToString(), foundedManifestItem.FileName);
                    var isFileExist = File.Exists(candidatePath) && fileSize == ComputeSize(candidatePath) && fileHash.Equals(await ComputeHash(candidatePath, cancellationToken));
                    if (isFileExist)
                    {
                        return candidatePath;
                    }
                }
            }

            // Reached when there is no manifest, no entry with that name, or no matching candidate
            // on disk.
            var globalFileCheck = await TryFindFileAsync(fileName, fileHash, fileSize, cancellationToken);
            return globalFileCheck;
        }

        /// <summary>
        /// Try to find file
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="fileHash"></param>
        /// <param name="fileSize"></param>
        /// <returns></returns>
        protected virtual async Task<string> TryFindFileAsync(string fileName, string fileHash, long fileSize, CancellationToken cancellationToken)
        {
            // Searches every folder under the app path, including all kept versions, using the
            // file name as the search pattern.
            var files = Directory.GetFiles(AppOptions.Value.AppPath, fileName, SearchOption.AllDirectories);
            foreach (var file in files)
            {
                // Rechecks the exact name, because search-pattern matching can return files whose
                // names differ from it.
                var isExist = Path.GetFileName(file).Equals(fileName, StringComparison.InvariantCultureIgnoreCase)
                              && fileSize == ComputeSize(file)
                              && fileHash.Equals(await ComputeHash(file, cancellationToken));
                if (isExist)
                {
                    return file;
                }
            }
            // An empty string, not null, means not found; the caller tests with IsNullOrEmpty.
            return string.Empty;
        }

        /// <summary>
        /// Get app version from start shell script file (cd Kiosk/9.0.188.46953 starts with 'cd')
        /// </summary>
        /// <param name="scriptFile"></param>
        public Version GetVersionFromScript(string scriptFile = null)
        {
            if (scriptFile == null)
            {
                scriptFile = AppOptions.Value.StartScriptPath;
            }
            if (!File.Exists(scriptFile))
            {
                return null;
            }
            var scriptLines = File.ReadAllLines(scriptFile);
            // Takes the first line whose trimmed start is "cd" in any case.
            var cdLine = scriptLines.FirstOrDefault(l => l.TrimStart().StartsWith("cd", StringComparison.OrdinalIgnoreCase));
            if (cdLine == null)
                return null;

            var args = cdLine.Split(' ');
            var path = args.Last();
            var filename = Path.GetFileName(path);
            if (!Version.TryParse(filename, out var version))
            {
                return null;
            }
            return version;
        }

        /// <summary>
        /// Cleans old versions
        /// </summary>
        public virtual Task CleanOldVersions(int? keepVersions = null, CancellationToken cancellationToken = default)
        {
            try
            {
                // The work runs synchronously and any error is only logged, so the returned task
                // is always completed and never faulted.
                VersionCleaner.Clean(CurrentVersion, keepVersions);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Returns the SHA-1 digest of the file's contents as base64, so 20 digest bytes become a
        /// 28-character string.
        /// </summary>
        protected static async Task<string> ComputeHash(string filename, CancellationToken cancellationToken)
        {
            using (var sha = SHA1.Create())
            {
                await using var stream = File.OpenRead(filename);
                var hash = await sha.ComputeHashAsync(stream, cancellationToken);
                return Convert.ToBase64String(hash);
            }
        }
        /// <summary>
        /// FileInfo.Length throws when the file does not exist, so callers check existence first or
        /// pass paths returned by a directory search.
        /// </summary>
        protected static long ComputeSize(string filename) => new FileInfo(filename).Length;


        /// <param name="filePath">Полный путь к файлу</param>
        public static void EnsureDirectoryForFile(string filePath)
        {
            var directory = Path.GetDirectoryName(filePath);
            // A bare file name has no directory part, so nothing is created and the file goes to
            // the current directory.
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }
        }
    }
}
