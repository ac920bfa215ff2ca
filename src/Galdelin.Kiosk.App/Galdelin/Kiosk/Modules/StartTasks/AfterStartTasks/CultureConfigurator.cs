/*
 * Synchronous startup task that sets the current thread's culture and UI culture to the shared
 * formatting culture from ToStringHelper.
 */
using Galdelin.Kiosk.CommonExtentions.Format;
using Galdelin.Kiosk.Interfaces.AfterStartTasks;

namespace Galdelin.Kiosk.Modules.StartTasks.AfterStartTasks;

internal class CultureConfigurator : IAfterStartTask
{
    public void RunTask() => ConfigureThreadCulture();

    public void StopTask() { }

    public void ConfigureThreadCulture()
    {
        var formatCulture = ToStringHelper.Culture;
        // Only the thread that runs this task is changed; other threads keep their own culture.
        Thread.CurrentThread.CurrentCulture   = formatCulture;
        Thread.CurrentThread.CurrentUICulture = formatCulture;
    }
}
