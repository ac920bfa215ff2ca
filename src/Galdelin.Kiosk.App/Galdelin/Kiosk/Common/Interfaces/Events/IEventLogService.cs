/*
 * Records kiosk events by source and code with optional text data, either synchronously or
 * asynchronously. One async variant takes a timeout in seconds, 15 by default, and FlushAsync is a
 * separate awaitable flush step.
 */
using Galdelin.Kiosk.Data.Enums;

namespace Galdelin.Kiosk.Common.Interfaces.Events;

public interface IEventLogService
{
    void AddToEventLog(EventSource eventSource, EventCode eventCode, string? data = null);
    Task AddToEventLogAsync(EventSource eventSource, EventCode eventCode, string? data = null, CancellationToken token = default);
    Task AddToEventLogWithTimeoutAsync(EventSource eventSource, EventCode eventCode,
        string? data = null, int timeoutSeconds = 15, CancellationToken token = default);
    Task FlushAsync(CancellationToken cancellationToken = default);
}
