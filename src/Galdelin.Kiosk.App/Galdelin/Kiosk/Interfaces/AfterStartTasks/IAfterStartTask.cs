/*
 * Start hook with parameterless run and stop methods, both returning nothing.
 */
namespace Galdelin.Kiosk.Interfaces.AfterStartTasks
{
    public interface IAfterStartTask
    {
        void RunTask();

        void StopTask();
    }
}
