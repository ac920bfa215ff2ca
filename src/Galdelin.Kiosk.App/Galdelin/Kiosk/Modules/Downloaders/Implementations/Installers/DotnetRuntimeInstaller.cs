/*
 * Makes sure the required .NET runtime channels (major.minor) are present, installing missing ones
 * with winget on Windows or with the dotnet-install.sh script on Linux. EnsureDependenciesAsync
 * merges the built-in 8.0 requirement with the caller's versions and reads the installed set from
 * "dotnet --list-runtimes". It installs missing channels in ascending order, stopping at the first
 * failure, then reports the runtime list through the mediator and lists the runtimes again to
 * confirm. The constructor starts a background cleanup of numbered backup files that the Linux
 * copy step leaves behind. A separate method removes one channel's runtimes and SDKs on Linux.
 */
using System.Runtime.InteropServices;
using MediatR;
using Microsoft.Extensions.Logging;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Handlers.Requests.Devices;
using Galdelin.Kiosk.Modules.Downloaders.Interfaces.Installers;
using Galdelin.Kiosk.Utilities;

namespace Galdelin.Kiosk.Modules.Downloaders.Implementations.Installers;

public class DotnetRuntimeInstaller : IRuntimeInstaller
{
    private readonly ILogger<DotnetRuntimeInstaller> _logger;
    private readonly IMediator _mediator;
    /// <summary>
    /// Minutes allowed for each install attempt.
    /// </summary>
    public const int DownloadTimeout = 40;

    /// <summary>
    /// Always checked, in addition to whatever versions the caller passes.
    /// </summary>
    private readonly HashSet<Version> RequiredVersions = new()
    {
        new Version(8, 0, 0),
    };

    public DotnetRuntimeInstaller(ILogger<DotnetRuntimeInstaller> logger, IMediator mediator)
    {
        _logger = logger;
        _mediator = mediator;
        // Runs in the background and is not awaited, so construction does not wait for the cleanup
        // to finish.
        CleanBackups();
    }
    
    public async Task EnsureDependenciesAsync(IEnumerable<Version> requiredVersions, CancellationToken ct)
    {
        // Union removes only exact duplicates, so 8.0.0 and 8.0.1 both stay, although
        // MatchesChannel treats them as the same channel.
        var versionsToCheck = RequiredVersions.Union(requiredVersions);

        _logger.LogInformation("▶ Починаю перевірку залежностей: {Versions}",
            string.Join(", ", versionsToCheck));

        var installed = await GetInstalledRuntimesAsync(ct);
        
        _logger.LogInformation("ℹ Встановлені рантайми: {Installed}",
            string.Join(", ", installed));

        // A requirement counts as met by any installed version with the same major and minor, so
        // required 8.0.0 is satisfied by installed 8.0.11.
        var missing = versionsToCheck
            .Where(req => !installed.Any(inst => MatchesChannel(req, inst)))
            .Order()
            .ToList();

        if (!missing.Any())
        {
            _logger.LogInformation("✔ Усі потрібні рантайми вже є.");
            return;
        }

        _logger.LogWarning("⚠ Відсутні рантайми: {Missing}",
            string.Join(", ", missing));

        foreach (var ver in missing)
        {
            // A failed channel throws at once, and any later channels are not attempted.
            var success = await TryInstallRuntimeAsync(ver, ct);
            if (!success)
                throw new InvalidOperationException($"❌ Не вдалося встановити runtime {ver}");
        }
        
        // The runtime list is reported before the final check, so it is sent even when that check
        // then throws.
        await UpdateRuntimeInfoAsync(ct);

        var afterInstall = await GetInstalledRuntimesAsync(ct);
        
        _logger.LogInformation("ℹ Список після інсталяції: {Installed}",
            string.Join(", ", afterInstall));

        var stillMissing = versionsToCheck
            .Where(req => !afterInstall.Any(inst => MatchesChannel(req, inst)))
            .ToList();

        if (stillMissing.Any())
        {
            var msg = $"❌ Після інсталяції відсутні: {string.Join(", ", stillMissing)}";
            _logger.LogError(msg);
            throw new InvalidOperationException(msg);
        }

        _logger.LogInformation("✔ Усі потрібні рантайми встановлені успішно.");
    }

    public async Task<bool> TryInstallRuntimeAsync(Version ver, CancellationToken ct)
    {
        try
        {
            using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(ct);
            // The install is cancelled either by the caller's token or after DownloadTimeout
            // minutes, whichever comes first.
            linkedCts.CancelAfter(TimeSpan.FromMinutes(DownloadTimeout));

            
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                // Windows — через winget
                _logger.LogInformation("▶ Спроба встановити runtime {Version} через winget...", ver);
                // winget is given only the major version, so the minor part of ver plays no role
                // on Windows.
                await CmdCommand.RunCmdCommandAndLogAsync($"winget install Microsoft.DotNet.Runtime.{ver.Major}",
                    true, linkedCts.Token);
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                // Linux — скачиваємо dotnet-install.sh і ставимо через sudo
                var majorMinor = $"{ver.Major}.{ver.Minor}";
                _logger.LogInformation("▶ Спроба встановити runtime {Version} через скрипт dotnet-install.sh...", ver);

                // Each channel gets its own temp folder, for example 8.0 uses
                // /var/tmp/dotnet_temp_8_0.
                var tempDir = $"/var/tmp/dotnet_temp_{ver.Major}_{ver.Minor}";

                // The steps are chained with &&, so a failed step stops the ones after it. The
                // script installs into the temp folder, and cp then merges that folder into
                // /usr/share/dotnet, keeping numbered backups of overwritten files, which
                // CleanBackups later deletes.
                var installCmd =
                    $"sudo mkdir -p {tempDir} && " +
                    $"wget -qO- https://dot.net/v1/dotnet-install.sh | sudo bash /dev/stdin --channel {majorMinor} --install-dir {tempDir} --no-path && " +
                    $"sudo cp -r {tempDir}/* /usr/share/dotnet/ --backup=numbered && " +
                    $"sudo rm -rf {tempDir}";

                await CmdCommand.RunSudoWithPipeAndLogAsync(installCmd, "<sudo-password>", linkedCts.Token);
            }

            _logger.LogInformation("✔ Runtime {Version} встановлено.", ver);
            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "❌ Помилка при встановленні runtime {Version}", ver);
            return false;
        }
    }

    public async Task<HashSet<Version>> GetInstalledRuntimesAsync(CancellationToken ct)
    {
        var (stdOut, stdErr) = await CmdCommand.RunCmdCommandAndLogAsync("dotnet --list-runtimes", false, ct);

        if (string.IsNullOrWhiteSpace(stdOut))
        {
            _logger.LogError(
                "❌ Не вдалося отримати список рантаймів. StdErr: {Error}", stdErr);
            throw new InvalidOperationException("Не вдалося отримати список рантаймів: " + stdErr);
        }

        // Each line has the form "Microsoft.NETCore.App 8.0.11 [path]", and the second token is
        // parsed. Tokens that Version cannot parse, such as "9.0.0-preview.1", are dropped. The
        // set merges equal versions from different frameworks, so an ASP.NET Core entry alone can
        // satisfy a channel.
        var versions = stdOut
            .Split(['\r', '\n'], StringSplitOptions.RemoveEmptyEntries)
            .Select(line => line.Split(' ', StringSplitOptions.RemoveEmptyEntries))
            .Where(parts => parts.Length >= 2)
            .Select(parts =>
            {
                var full = parts[1];
                return Version.TryParse(full, out var ver) ? ver : null;
            })
            .Where(ver => ver != null)
            .ToHashSet()!;

        _logger.LogInformation("✔ Отримано список рантаймів: {Versions}",
            string.Join(", ", versions));

        return versions;
    }
    
    /// <summary>
    /// Reads the same output but keeps "framework version" strings, and returns an empty list
    /// instead of throwing on any error.
    /// </summary>
    public async Task<List<string>> GetInstalledRuntimesListSafeAsync(CancellationToken ct)
    {
        var result = new List<string>();

        try
        {
            var (stdOut, stdErr) = await CmdCommand.RunCmdCommandAndLogAsync("dotnet --list-runtimes", false, ct);

            if (!string.IsNullOrWhiteSpace(stdOut))
            {
                result = stdOut
                    .Split(['\r', '\n'], StringSplitOptions.RemoveEmptyEntries)
                    .Select(line => line.Split(' ', StringSplitOptions.RemoveEmptyEntries))
                    .Where(parts => parts.Length >= 2)
                    .Select(parts =>
                    {
                        var runtime = parts[0];
                        var version = parts[1];
                        return $"{runtime} {version}";
                    })
                    .ToList();
            }

            if (result.Count == 0)
            {
                _logger.LogWarning(
                    "⚠ Список рантаймів порожній або не вдалося розпарсити.");
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex,
                "Помилка при отриманні списку рантаймів: {Message}", ex.Message);
        }

        return result;
    }
    
    /// <summary>
    /// Sends the comma-joined runtime list as an AddKioskDevice of type Other. Nothing is sent when
    /// the list is empty, and failures are only logged.
    /// </summary>
    public async Task UpdateRuntimeInfoAsync(CancellationToken ct)
    {
        try
        {
            var runtimes = await GetInstalledRuntimesListSafeAsync(ct);

            if (runtimes.HasItems())
            {
                await _mediator.Send(
                    new AddKioskDevice(
                        DeviceType.Other,
                        ".NET runtime list",
                        string.Empty,
                        string.Join(", ", runtimes),
                        false,
                        null
                    )
                );
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex,
                "Помилка при оновленні списку рантаймів: {Message}", ex.Message);
        }
    }

    /// <summary>
    /// Deletes the channel's shared frameworks and SDKs under /usr/share/dotnet with sudo, then the
    /// per-user copies under ~/.dotnet without sudo. The globs use major.minor, so 8.0 matches
    /// folders like 8.0.11.
    /// </summary>
    public async Task<bool> TryRemoveDotnetVersionLinuxAsync(Version version, CancellationToken ct)
    {
        try
        {
            _logger.LogInformation("▶ Спроба видалити .NET {Version} SDK та Runtime...", version);

            string majorMinor = $"{version.Major}.{version.Minor}";

            await CmdCommand.RunSudoWithPipeAndLogAsync(
                $"rm -rf /usr/share/dotnet/shared/Microsoft.NETCore.App/{majorMinor}.* " +
                $"/usr/share/dotnet/shared/Microsoft.AspNetCore.App/{majorMinor}.* " +
                $"/usr/share/dotnet/shared/Microsoft.WindowsDesktop.App/{majorMinor}.*", 
                "<sudo-password>", ct);

            await CmdCommand.RunSudoWithPipeAndLogAsync(
                $"rm -rf /usr/share/dotnet/sdk/" + majorMinor + ".*", 
                "<sudo-password>", ct);

            await CmdCommand.RunCmdCommandAndLogAsync(
                $"rm -rf ~/.dotnet/sdk/{majorMinor}.* ~/.dotnet/shared/Microsoft.NETCore.App/{majorMinor}.* ~/.dotnet/shared/Microsoft.AspNetCore.App/{majorMinor}.*", 
                false, ct);

            _logger.LogInformation("✔ .NET {Version} успішно видалено.", version);
            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "❌ Помилка при видаленні .NET {Version}: {Message}",
                version, ex.Message);
            return false;
        }
    }

    
    public void CleanBackups()
    {
        Task.Run(() =>
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                try
                {
                    // "*.~*~" matches cp's numbered backups, such as "libx.so.~1~".
                    var backupFiles = Directory.GetFiles("/usr/share/dotnet", "*.~*~", SearchOption.AllDirectories);
                    foreach (var file in backupFiles)
                    {
                        // Files that fail with an IOException are skipped so the rest can still be
                        // deleted. Any other failure ends the loop and is logged as a warning.
                        try { File.Delete(file); } catch (IOException) { }
                    }
                }
                catch (Exception e)
                {
                    _logger.LogWarning(e, "Не вдалося виконати очистку тимчасових бекап-файлів .NET");
                }
            }
        });
    }

    /// <summary>
    /// Build and revision are ignored, so only the release channel is compared.
    /// </summary>
    private static bool MatchesChannel(Version required, Version installed)
    {
        return required.Major == installed.Major &&
               required.Minor == installed.Minor;
    }
}
