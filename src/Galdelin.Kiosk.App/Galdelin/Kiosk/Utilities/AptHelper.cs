/*
 * Makes sure a Debian package is installed: asks dpkg-query, and when the package is missing
 * installs it with apt-get through sudo and asks again. Other systems have no apt: false.
 */
namespace Galdelin.Kiosk.Utilities;

public static class AptHelper
{
    public static async Task<bool> EnsurePackageInstalledAsync(string packageName, CancellationToken cancellationToken = default)
    {
        if (!OperatingSystem.IsLinux())
            return false;
        if (await IsPackageInstalledAsync(packageName, cancellationToken).ConfigureAwait(false))
            return true;

        await CmdCommand.RunSudoWithPipeAndLogAsync($"apt-get install -y {packageName}", "<sudo-password>", cancellationToken).ConfigureAwait(false);
        return await IsPackageInstalledAsync(packageName, cancellationToken).ConfigureAwait(false);
    }

    private static async Task<bool> IsPackageInstalledAsync(string packageName, CancellationToken cancellationToken = default)
    {
        var (stdOut, _) = await CmdCommand.RunCmdCommandAsync($"dpkg-query -W -f='${{Status}}' {packageName}", false, cancellationToken).ConfigureAwait(false);
        return stdOut.Contains("install ok installed");
    }
}
