/*
 * Runs a periodic ping on a background task for device builders. Each period it skips busy ticks,
 * calls the supplied ping, and updates the payments receiver's error flag and the event log from
 * the result. The task slot and its lock are static, so StartPolling starts at most one loop until
 * StopPolling clears the slot.
 */
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Handlers.Requests.Kiosks;
using Galdelin.Kiosk.Utilities.Common.DI;
using Interfaces.Device;
using Interfaces.Device.Builders;
using MediatR;
using Microsoft.Extensions.Logging;
using Garvifen.BusinessObjects.PR;
using Galdelin.Kiosk.Common;
using EventCode = Galdelin.Kiosk.Data.Enums.EventCode;

namespace DeviceManager.Builders;

public abstract class BasePollingDevice<TDevice>(
    IMediator mediator,
    IPaymentsReceiver paymentsReceiver)
    : IComPortDeviceBuilder<TDevice>, ITcpIpDeviceBuilder<TDevice> where TDevice : IDevice
{
    /// <summary>
    /// Static per closed generic type, so all builders over the same TDevice share one loop slot.
    /// </summary>
    private static Task PollThread;
    private static readonly object Locker = new object();
    private static ManualResetEvent PollExitEvent;

    private readonly ILogger<TDevice> Logger = DependencyManager.Resolve<ILogger<TDevice>>();
    private readonly ManualResetEvent _mExitEvent = new ManualResetEvent(false);
    protected readonly IMediator Mediator = mediator;
    protected readonly IPaymentsReceiver PaymentsReceiver = paymentsReceiver;

    public abstract bool Open(byte comPort, bool needPing = false);
    public abstract bool Open(string ipAddress, string port, bool needPing = false);

    public abstract void Dispose();
    public abstract void Close();

    public abstract DeviceType DeviceType { get; }
    public abstract EventSource EventSource { get; }
    public abstract TDevice Device { get; }
    public abstract bool IsEnabled { get; }
    public abstract bool IsBusy { get; }

    protected void StartPolling(EventSource eventSource, PR_DEVICE_ERROR_TYPE deviceError, TimeSpan period,
        Func<bool> ping)
    {
        if (PollThread is not null)
            return;

        lock (Locker)
        {
            // Checked again under the lock, since two callers can pass the unlocked check at the
            // same time.
            if (PollThread is not null)
                return;
            Logger.LogInformation($"Запуск потока опрашивания {eventSource}");
            PollExitEvent = _mExitEvent;
            PollThread = Task.Run(() =>
            {
                var isPollingTransition = false;
                var isPolling = false;

                // WaitOne returns true only after the exit event is set, which ends the loop;
                // otherwise each pass starts after one full period.
                while (!_mExitEvent.WaitOne(period))
                {
                    try
                    {
                        // A busy tick skips the ping and keeps the stored previous result.
                        if (IsBusy)
                        {
                            Logger.LogInformation($"Device {DeviceType} {EventSource} is busy...");
                            continue;
                        }

                        // If ping throws, isPolling is treated as false and the catch logs.
                        isPolling = ping.Invoke();

                        // A success after a false previous result clears the error, records the
                        // result and skips the state update below.
                        if (isPollingTransition is false && isPolling is true)
                        {
                            PaymentsReceiver.SetErrorType(deviceError, false);
                            isPollingTransition = true;
                            continue;
                        }
                    }
                    catch (Exception e)
                    {
                        isPolling = false;
                        Logger.LogError($"Отсуствует соединение с {eventSource}");
                        Logger.LogError(e, e.Message);
                    }

                    // A changed result sets the error flag and sends an OfflineDevice event,
                    // blocking until the send completes.
                    if (isPollingTransition != isPolling)
                    {
                        PaymentsReceiver.SetErrorType(deviceError, true);
                        Mediator
                            .Send(new AddEventLog(eventSource, EventCode.OfflineDevice))
                            .RunSync();
                    }

                    isPollingTransition = isPolling;
                }
            });
        }
    }

    public virtual void HandleDeviceChanged(string serial, string model, string comPort)
    {
    }

    /// <summary>
    /// Set ends the wait, Wait blocks until the loop exits, clearing the slot allows a new start,
    /// and Reset re-arms the event.
    /// </summary>
    protected void StopPolling()
    {
        lock (Locker)
        {
            PollExitEvent?.Set();
            PollThread?.Wait();
            PollThread = null;
            PollExitEvent?.Reset();
        }
    }

    public virtual async Task CloseAsync(CancellationToken token = new CancellationToken())=> Close();
}
