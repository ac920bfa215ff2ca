namespace Galdelin.Kiosk.Modules.Downloaders.Interfaces.Installers
{
    /// <summary>
    /// Ensures that required .NET runtimes are present on the target machine
    /// and installs them if missing.
    /// </summary>
    public interface IRuntimeInstaller
    {
        /// <summary>
        /// Ensures all required runtimes from <paramref name="requiredVersions"/> are installed.
        /// </summary>
        Task EnsureDependenciesAsync(
            IEnumerable<Version> requiredVersions,
            CancellationToken ct);

        /// <summary>
        /// Enumerates the currently installed runtimes on the machine.
        /// </summary>
        Task<HashSet<Version>> GetInstalledRuntimesAsync(CancellationToken ct);

        /// <summary>
        /// Returns installed runtimes list as human-readable strings.
        /// </summary>
        Task<List<string>> GetInstalledRuntimesListSafeAsync(CancellationToken ct);

        /// <summary>
        /// Tries to install the runtime of the given version.
        /// </summary>
        Task<bool> TryInstallRuntimeAsync(
            Version ver,
            CancellationToken ct);

        /// <summary>
        /// Updates runtime info.
        /// </summary>
        Task UpdateRuntimeInfoAsync(CancellationToken ct);
    }
}
