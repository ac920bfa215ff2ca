/*
 * Reports the current operating system, computing each check once on first access and caching it
 * in a nullable field.
 */
using System.Runtime.InteropServices;

namespace Galdelin.Kiosk.Utilities.Runtime;

public static class RuntimeHelper
{
    public static bool IsWindows => _isWindows ??= RuntimeInformation.IsOSPlatform(OSPlatform.Windows);
    public static bool IsLinux => _isLinux ??= RuntimeInformation.IsOSPlatform(OSPlatform.Linux);
    public static bool IsOSX => _isOSX ??= RuntimeInformation.IsOSPlatform(OSPlatform.OSX);

    private static bool? _isWindows;
    private static bool? _isLinux;
    private static bool? _isOSX;
}
