/*
 * Pipe names that both processes must use identically to connect.
 */
namespace Galdelin.Kiosk.Ipc.Consts;

public static class PipeNames
{
    public const string WatchdogPipe = "Watchdog.Next.Pipe";
    public const string KioskPipe = "Dispatcher.Next.Kiosk.Pipe";
}
