/*
 * Deletes old version folders from one directory. It keeps the highest N parsed versions plus the
 * version currently running, and leaves folders whose names do not parse as a version untouched.
 */
using Serilog;
using ILogger = Serilog.ILogger;

namespace Galdelin.Kiosk.Modules.Downloaders.Implementations;

public class VersionCleaner
{
    private static readonly ILogger Logger = Log.ForContext<VersionCleaner>();

    private readonly string _directoryPath;
    private readonly int _keepVersions;

    public VersionCleaner(string directoryPath, int keepVersions = 3)
    {
        _directoryPath = directoryPath;
        _keepVersions = keepVersions;
    }

    /// <summary>
    /// Passing keepVersions overrides the count given to the constructor for this call only.
    /// </summary>
    public void Clean(Version currentVersion, int? keepVersions = null)
    {
        var dirs = Directory.GetDirectories(_directoryPath);

        var keep = keepVersions ?? _keepVersions;

        var sortedVersions = dirs
            .Select(d => new
            {
                Path = d,
                Name = Path.GetFileName(d),
                Version = TryParseVersion(Path.GetFileName(d))
            })
            .Where(x => x.Version != null)
            .OrderByDescending(x => x.Version)
            .ToList();

        // With keep at 0 or below, Take returns nothing, so every versioned folder except
        // currentVersion is deleted.
        var keepSet = sortedVersions
            .Take(keep)
            .Select(x => x.Version)
            .ToHashSet();

        // The running version is kept even when it falls outside the top N, so up to keep+1
        // folders can remain.
        keepSet.Add(currentVersion);

        var toDelete = sortedVersions
            .Where(x => !keepSet.Contains(x.Version));

        foreach (var d in toDelete)
        {
            try
            {
                // Deleting is recursive, and a failure on one folder is logged without stopping
                // the others.
                Directory.Delete(d.Path, true);
                Logger.Information("Deleted directory " + d.Name);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, $"Failed to delete {d.Name}: {ex.Message}");
            }
        }
    }

    private static Version? TryParseVersion(string name)
    {
        // Everything after the first space, all underscores and a ".zip" suffix are removed, so
        // "1.4.2.zip" and "1.4.2 backup" both parse as 1.4.2.
        var part = name.Split(' ')[0].Replace("_", "").Replace(".zip", "", StringComparison.OrdinalIgnoreCase);
        return Version.TryParse(part, out var v) ? v : null;
    }
}
