/*
 * Entry points for the service menu and the processing server's commands that end the kiosk
 * application: each records its exit reason with the dispatcher, which waits for payments, closes
 * the UI and stops the host; what follows the stop (restarter, reboot, power-off) is chosen from
 * that reason when the application has stopped.
 */
using Interfaces;

namespace Galdelin.Kiosk.Utilities;

public static class ApplicationController
{
    public static void Restart() => DispatcherController.ShutdownDispatcher(ExitReason.Restart);

    public static void RestartAfterUpdate() => DispatcherController.ShutdownDispatcher(ExitReason.RestartAfterUpdate);

    public static void RestartOS() => DispatcherController.ShutdownDispatcher(ExitReason.OsReboot);

    public static void ShutdownOS() => DispatcherController.ShutdownDispatcher(ExitReason.OsShutdown);
}
