/*
 * Runs as an MSBuild task that first writes a version JSON file into OutputPath and then writes a
 * manifest of every file under OutputPath but the manifest itself. Both steps read the executable's file version through
 * FileVersionInfo, so ExecutableFileName must name a file inside OutputPath. Each step catches and
 * logs its own exceptions, so a failed version file does not stop the manifest, and the task
 * result depends only on whether any error was logged.
 */
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace Galdelin.Kiosk.MSBuildTasks
{
    public class GenerateManifest : Microsoft.Build.Utilities.Task
    {
        [Required]
        public string OutputPath { get; set; }
        
        [Required]
        public string ExecutableFileName { get; set; }

        public string ManifestFileName { get; set; }
        
        [Required]
        public string VersionFileName { get; set; } = "backend.version.json";

        public override bool Execute()
        {
            // Runs before the files are listed, so the version file is itself included in the
            // manifest; its errors are logged inside and never reach the catch below.
            CreateVersionFile();
            try
            {
                Log.LogMessage(MessageImportance.High, $"[GenerateManifest] Starting manifest generation. OutputPath: {OutputPath}...");
                var executablePath = Path.Combine(OutputPath, ExecutableFileName);
                var versionInfo = FileVersionInfo.GetVersionInfo(executablePath);
                var targetVersion = versionInfo.FileVersion;
                var manifestFileName = string.IsNullOrEmpty(ManifestFileName) ? $"{targetVersion}.json" : ManifestFileName;
                var manifestPath = Path.Combine(OutputPath, manifestFileName);
                var files = Directory.GetFiles(OutputPath, "*.*", SearchOption.AllDirectories)
                    .Where(x => !string.Equals(Path.GetFullPath(x), Path.GetFullPath(manifestPath), StringComparison.OrdinalIgnoreCase))
                    .ToArray();
                // FileName removes every occurrence of OutputPath and switches to forward slashes:
                // with OutputPath "out" the file "out\sub\a.dll" becomes "/sub/a.dll", and with
                // "out\" it becomes "sub/a.dll".
                var items = files
                    .Select(x => new ManifestItem()
                    {
                        FileName = x.Replace(OutputPath, string.Empty).Replace('\\', '/'),
                        FileHash = ComputeHash(x),
                        FileSize = ComputeSize(x)
                    }).ToList();
                var json = JsonConvert.SerializeObject(items, Formatting.Indented);
                File.WriteAllText(manifestPath, json);
                Log.LogMessage(MessageImportance.High, $"[GenerateManifest] Manifest for {Path.GetFileName(executablePath)} successfully generated and saved to {manifestPath} file.");
            }
            catch (Exception ex)
            {
                Log.LogErrorFromException(ex);
            }
            
            
            // Fails the task if either step logged an error.
            return !Log.HasLoggedErrors;
        }

        private void CreateVersionFile()
        {
            try
            {
                var filename = VersionFileName;
                var executablePath = Path.Combine(OutputPath, ExecutableFileName);
                var versionInfo = FileVersionInfo.GetVersionInfo(executablePath);
                var targetVersion = new { version = versionInfo.FileVersion, productVersion = versionInfo.ProductVersion, fileVersion = versionInfo.FileVersion };
                var json = JsonConvert.SerializeObject(targetVersion, Newtonsoft.Json.Formatting.Indented);
                File.WriteAllText(Path.Combine(OutputPath, filename), json);
                Log.LogMessage(MessageImportance.High, $"[GenerateManifest] VersionFile for {Path.GetFileName(executablePath)} successfully generated and saved to {filename} file.");
            }
            catch (Exception ex)
            {
                Log.LogErrorFromException(ex);
            }
        }

        private static string ComputeHash(string filename)
        {
            using (var algorithm = SHA1.Create())
            using (var stream = File.OpenRead(filename))
            {
                var hash = algorithm.ComputeHash(stream);
                // SHA-1 yields 20 bytes, which Base64 turns into a 28-character string.
                return Convert.ToBase64String(hash);
            }
        }

        private static long ComputeSize(string filename)
        {
            var file = new FileInfo(filename);
            return file.Length;
        }
    }
    
    /// <summary>
    /// One element of the manifest's JSON array, serialized under these property names.
    /// </summary>
    public class ManifestItem
    {
        public string FileName { get; set; }
        
        public string FileHash { get; set; }
        
        public long FileSize { get; set; }
    }
}
