/*
 * Runs BeforeStartTasks.SystemEnvironmentConfigurator.ConfigureAsync again as an after-start task
 * with the start-up token; stopping does nothing.
 */
using Galdelin.Kiosk.Interfaces.AfterStartTasks;

namespace Galdelin.Kiosk.Modules.StartTasks.AsyncAfterStartTasks
{
    internal class ConfigureSystemEnvironmentTask : IAsyncAfterStartTask
    {
        public Task RunTaskAsync(CancellationToken token = default)
        {
            return BeforeStartTasks.SystemEnvironmentConfigurator.ConfigureAsync(token);
        }

        public Task StopTaskAsync(CancellationToken token = default)
        {
            return Task.CompletedTask;
        }
    }
}
