/*
 * Reports disk space per disk, with error and warning flags alongside long error and warning
 * limits.
 */
namespace Galdelin.Kiosk.Common.Interfaces.Health;

public interface IDiskSpaceWatcher
{
    bool HasError { get; }

    bool HasWarning { get; }

    long ErrorLimit { get; }

    long WarningLimit { get; }

    IReadOnlyList<DiskSpaceInfo> Disks { get; }
}
