/*
 * Answers inter-process commands from other processes. It reports the entry assembly's version,
 * and it turns a reason string into an ExitReason before it asks the dispatcher to shut down. Each
 * stop command sends a fixed reply string after the dispatcher call.
 */
using System.Reflection;
using Galdelin.Kiosk.Ipc.Interfaces;
using Galdelin.Kiosk.Utilities;
using Interfaces;

namespace Galdelin.Kiosk.App.Ipc
{
    public class KioskCommands : IKioskCommands
    {
        public async Task<string> GetVersionAsync()
        {
            // Returns "Unknown version" when there is no entry assembly or it has no version.
            return Assembly.GetEntryAssembly()?.GetName().Version?.ToString() ?? "Unknown version";
        }

        public async Task<string> RestartAsync(string? restartReason = null)
        {
            // Only "Start" and "Update" are recognised. Any other text, null included, restarts
            // with Start, so "Shutdown" here still gives Start.
            var exitReason = restartReason switch
            {
                nameof(ExitReason.Start) => ExitReason.Start,
                nameof(ExitReason.Update) => ExitReason.Update,
                _ => ExitReason.Start
            };

            DispatcherController.ShutdownDispatcher(exitReason, true);
            // Fixed reply the caller can match on to confirm the restart was requested.
            return "restart_ok";
        }

        public Task<string> ShutdownAsync(string? shutdownReason = null)
        {
            // Names must match ExitReason members exactly and are case-sensitive. Null or unknown
            // text becomes Exception, unlike restart, which falls back to Start.
            var exitReason = shutdownReason switch
            {
                nameof(ExitReason.Exception) => ExitReason.Exception,
                nameof(ExitReason.Start) => ExitReason.Start,
                nameof(ExitReason.ExceptionFatal) => ExitReason.ExceptionFatal,
                nameof(ExitReason.ExceptionMain) => ExitReason.ExceptionMain,
                nameof(ExitReason.Shutdown) => ExitReason.Shutdown,
                nameof(ExitReason.StartTaskWorkerStop) => ExitReason.StartTaskWorkerStop,
                nameof(ExitReason.UnhandledTaskException) => ExitReason.UnhandledTaskException,
                nameof(ExitReason.Update) => ExitReason.Update,
                _ => ExitReason.Exception
            };
            
            DispatcherController.ShutdownDispatcher(exitReason, true);
            return Task.FromResult("shutdown_ok");
        }
    }
}
