/*
 * One watched disk as the disk-space watcher last saw it: its name (mount point or drive root), the
 * bytes free for the app and its total size in bytes.
 */
namespace Galdelin.Kiosk.Common.Interfaces.Health;

public sealed record DiskSpaceInfo(string Name, long AvailableFreeSpace, long TotalSize);
