/*
 * Waits for the default page, either blocking or asynchronously, with an optional timeout and a
 * polling interval of 5 by default.
 */
namespace Galdelin.Kiosk.Common.Interfaces.Waiters;

public interface IDefaultPageWaiter
{
    [Obsolete("Теперь все сервисы выполняются на <new ServiceThreadScheduler()>, ожидание не требуется")]
    void Wait(TimeSpan? timeoutInterval = null, int pollingInterval = 5);
    [Obsolete("Теперь все сервисы выполняются на <new ServiceThreadScheduler()>, ожидание не требуется")]
    Task WaitAsync(TimeSpan? timeoutInterval = null, int pollingInterval = 5, CancellationToken ct = default);
}
