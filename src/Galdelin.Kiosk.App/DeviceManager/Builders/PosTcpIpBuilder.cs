/*
 * Follows the same flow as the COM-port POS builder, but over TCP/IP. Open with an address and
 * port checks the enabled setting, opens the terminal, sets or clears the POS error flag, and can
 * start a two-minute poll that reconnects, reads model and serial, disconnects and records the
 * device. The COM-port overload always fails, and Dispose stops polling before closing.
 */
using SettingsConfig;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Interfaces.Providers;
using Galdelin.Kiosk.Processing.Domain.Features;
using Interfaces.DB;
using Interfaces.Device;
using Interfaces.Device.Builders;
using Interfaces.PosTerminal;
using MediatR;
using Microsoft.Extensions.Logging;
using Garvifen.BusinessObjects.PR;
using Galdelin.Kiosk.Common;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using EventCode = Galdelin.Kiosk.Data.Enums.EventCode;
using PrState = Garvifen.BusinessObjects.PR.PrState;

namespace DeviceManager.Builders;

public class PosTcpIpBuilder : BasePollingDevice<IPosTerminal>, ITcpIpDeviceBuilder<IPosTerminal>
{
    private readonly ILogger<PosTcpIpBuilder> Logger;
    /// <summary>
    /// Holds the same receiver that the base class keeps in PaymentsReceiver.
    /// </summary>
    private readonly IPaymentsReceiver _paymentsReceiver;
    private readonly SettingsManager _settingsManager;
    private readonly IDBKioskDeviceManager _dbKioskDeviceManager;
    private readonly IUpdatePaymentMethodsDomainCommand _updatePaymentMethods;
    private readonly IKioskPropertyProvider _kioskPropertyProvider;
    /// <summary>
    /// Read from the kiosk property provider on every access, so a change takes effect at the next
    /// Open.
    /// </summary>
    private bool PollOfPosEnabled => _kioskPropertyProvider.GetBool(KioskPropertyKeys.EnablePollOfDevice);

    public PosTcpIpBuilder(ILogger<PosTcpIpBuilder> _logger, IMediator mediator, IPosTerminal posTerminal,
        IPaymentsReceiver paymentsReceiver, SettingsManager settingsManager, IDBKioskDeviceManager dbKioskDeviceManager,
        IUpdatePaymentMethodsDomainCommand updatePaymentMethods, IKioskPropertyProvider kioskPropertyProvider) : base(
        mediator, paymentsReceiver)
    {
        Logger = _logger;
        _paymentsReceiver = paymentsReceiver;
        _settingsManager = settingsManager;
        _dbKioskDeviceManager = dbKioskDeviceManager;
        _updatePaymentMethods = updatePaymentMethods;
        _kioskPropertyProvider = kioskPropertyProvider;
        // Assigned here because the abstract Device property is overridden with a get-only
        // auto-property.
        Device = posTerminal;
    }

    /// <summary>
    /// While any of these holds, the poll loop skips its tick without pinging.
    /// </summary>
    public override bool IsBusy => _paymentsReceiver.State is PrState.Error || Device?.IsInitialized == true ||
                                   Device?.IsBusy == true;

    public override DeviceType DeviceType => Device.DeviceType;
    public override EventSource EventSource => EventSource.PosTerminal;
    public override IPosTerminal Device { get; }

    public override bool IsEnabled => _settingsManager.Settings.DeviceSettings.UsePosTerminal;

    public override void HandleDeviceChanged(string serial, string model, string comPort)
    {
        _updatePaymentMethods.ExecuteAsync(serial).RunSync();
        base.HandleDeviceChanged(serial, model, comPort);
    }

    /// <summary>
    /// Always reports failure, so this builder only opens over the network.
    /// </summary>
    public override bool Open(byte comPort, bool needPing = false)
    {
        return false;
    }

    public override bool Open(string ipAddress, string port, bool needPing = false)
    {
        try
        {
            // A disabled terminal is never contacted and is treated as a failed open.
            var opened = IsEnabled && Device.Open(ipAddress, port, needPing);

            if (opened)
            {
                if (PollOfPosEnabled)
                {
                    // Ignored if a poll loop already exists for IPosTerminal, since the COM-port
                    // builder shares the same loop slot.
                    StartPolling(EventSource, PR_DEVICE_ERROR_TYPE.PR_DEVICE_ERROR_TYPE_POS, TimeSpan.FromMinutes(2),
                        () =>
                        {
                            // The captured address and port are reused on every tick; a failed
                            // connect reports the terminal offline.
                            if (!Device.Open(ipAddress, port))
                                return false;

                            var serialNumber = Device.GetSerial();
                            var model = Device.GetModel();
                            // Disconnected before the database write, so each ping leaves the
                            // terminal closed.
                            Device.Close();

                            Logger.LogInformation($"Устройство обнаружено. Модель: {model}. Серийный номер {serialNumber}, тип подключения TCP/IP");
                            _dbKioskDeviceManager.AddToKioskDevices(DeviceType, model, serialNumber,
                                DeviceType.ToString());

                            return true;
                        });
                }

                // Clears the POS error only on a successful open; the poll loop may change it
                // later.
                _paymentsReceiver.SetErrorType(PR_DEVICE_ERROR_TYPE.PR_DEVICE_ERROR_TYPE_POS, false);
                return true;
            }
            else
            {
                _paymentsReceiver.SetErrorType(PR_DEVICE_ERROR_TYPE.PR_DEVICE_ERROR_TYPE_POS, true);
                return false;
            }
        }
        catch (Exception e)
        {
            // Sets the error flag and rethrows, so callers still see the failure.
            _paymentsReceiver.SetErrorType(PR_DEVICE_ERROR_TYPE.PR_DEVICE_ERROR_TYPE_POS, true);
            throw;
        }
    }

    public override void Close()
    {
        try
        {
            Device?.Close();
        }
        catch (Exception e)
        {
            // Close failures are logged and swallowed, so a failing close does not throw out of
            // Dispose.
            Logger.LogError(e, e.Message);
        }
    }

    public override void Dispose()
    {
        StopPolling();
        Close();
    }
}
