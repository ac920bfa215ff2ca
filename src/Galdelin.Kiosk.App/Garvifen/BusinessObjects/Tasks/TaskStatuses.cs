/*
 * Background task states; 4 is unused, so WaitingToGetStatus is 5 and Canceled is 10.
 */
namespace Garvifen.BusinessObjects.Tasks
{
    public enum TaskStatuses
    {
        WaitingToProcess = 1,
        InProcess,
        Processed,
        WaitingToGetStatus = 5,
        Error,
        CriticalError,
        WaitingToCancel,
        WaitingToReProcess,
        Canceled
    }
}
