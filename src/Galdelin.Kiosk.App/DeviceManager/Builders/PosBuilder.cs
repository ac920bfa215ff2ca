/*
 * Opens the bank card terminal on a COM port and mirrors the outcome into the payments receiver's
 * POS error flag. When the kiosk property enables it, it also starts a two-minute poll that
 * reopens the port, reads model and serial, closes the port and records the device. Disposal stops
 * the poll before closing the terminal.
 */
using SettingsConfig;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Interfaces.Providers;
using Galdelin.Kiosk.Processing.Domain.Features;
using Interfaces.DB;
using Interfaces.PosTerminal;
using MediatR;
using Microsoft.Extensions.Logging;
using Garvifen.BusinessObjects.PR;
using Galdelin.Kiosk.Common;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Interfaces.Device;
using EventCode = Galdelin.Kiosk.Data.Enums.EventCode;
using PrState = Garvifen.BusinessObjects.PR.PrState;

namespace DeviceManager.Builders;

public class PosBuilder(
    ILogger<PosBuilder> logger,
    IMediator mediator,
    IPosTerminal posTerminal,
    IPaymentsReceiver paymentsReceiver,
    SettingsManager settingsManager,
    IDBKioskDeviceManager dbKioskDeviceManager,
    IUpdatePaymentMethodsDomainCommand updatePaymentMethods,
    IKioskPropertyProvider kioskPropertyProvider
) : BasePollingDevice<IPosTerminal>(mediator, paymentsReceiver)
{
    /// <summary>
    /// The poll skips every tick while this is true: the receiver is in error state, the terminal
    /// is initialized, or the terminal is busy.
    /// </summary>
    public override bool IsBusy => PaymentsReceiver.State is PrState.Error || Device?.IsInitialized == true ||
                                   Device?.IsBusy == true;

    public override DeviceType DeviceType => Device.DeviceType;
    public override EventSource EventSource => EventSource.PosTerminal;
    public override IPosTerminal Device { get; } = posTerminal;

    public override bool IsEnabled => settingsManager.Settings.DeviceSettings.UsePosTerminal;

    public override void HandleDeviceChanged(string serial, string model, string comPort)
    {
        // Blocks until payment methods are refreshed for the new serial, then runs the base no-op.
        updatePaymentMethods.ExecuteAsync(serial).RunSync();
        base.HandleDeviceChanged(serial, model, comPort);
    }

    public override bool Open(byte comPort, bool needPing = false)
    {
        try
        {
            // Short-circuits, so a disabled terminal is never opened and counts as a failed open.
            var opened = IsEnabled && Device.Open(comPort, needPing);

            if (opened)
            {
                if (kioskPropertyProvider.GetBool(KioskPropertyKeys.EnablePollOfDevice))
                {
                    // StartPolling does nothing if a loop already runs for IPosTerminal, so the
                    // first builder to start polling supplies the port and lambda that get polled.
                    StartPolling(EventSource, PR_DEVICE_ERROR_TYPE.PR_DEVICE_ERROR_TYPE_POS, TimeSpan.FromMinutes(2),
                        () =>
                        {
                            // Each poll opens the port itself; a failed open reports the terminal
                            // offline.
                            if (!Device.Open(comPort))
                                return false;

                            var serialNumber = Device.GetSerial();
                            var model = Device.GetModel();
                            // Closed again before the database write, so each ping leaves the
                            // terminal closed.
                            Device.Close();

                            logger.LogInformation("Устройство обнаружено. Модель: " + model + ". Серийный номер " +
                                                  serialNumber);
                            dbKioskDeviceManager.AddToKioskDevices(DeviceType, model, serialNumber,
                                DeviceType.ToString());

                            return true;
                        });
                }

                PaymentsReceiver.SetErrorType(PR_DEVICE_ERROR_TYPE.PR_DEVICE_ERROR_TYPE_POS, false);
                return true;
            }
            else
            {
                PaymentsReceiver.SetErrorType(PR_DEVICE_ERROR_TYPE.PR_DEVICE_ERROR_TYPE_POS, true);
                return false;
            }
        }
        catch (Exception e)
        {
            // An exception from opening also sets the error flag before it is rethrown to the
            // caller.
            PaymentsReceiver.SetErrorType(PR_DEVICE_ERROR_TYPE.PR_DEVICE_ERROR_TYPE_POS, true);
            throw;
        }
    }

    /// <summary>
    /// The network overload only forwards to the device, with no enabled check, error flag or
    /// polling.
    /// </summary>
    public override bool Open(string ipAddress, string port, bool needPing = false)
    {
        return Device.Open(ipAddress, port, needPing);
    }

    public override void Close()
    {
        try
        {
            Device?.Close();
        }
        catch (Exception e)
        {
            logger.LogError(e, e.Message);
        }
    }

    public override void Dispose()
    {
        StopPolling();
        Close();
    }
}
