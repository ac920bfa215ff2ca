/*
 * Host-start hook with run and stop; these void methods report failure only by throwing.
 */
namespace Galdelin.Kiosk.Interfaces.AfterStartTasks
{
    public interface IAfterHostStartTask
    {
        void RunTask();

        void StopTask();
    }
}
