/*
 * Drives the card terminal for the kiosk: opening it, pinging, checking the connection, reading
 * model and serial, updating firmware, and running purchases and confirmations through the base
 * SendCommand so each call gets an open port. After every successful open it reconciles the
 * terminal's serial with the kiosk device table, re-adding a row marked removed and refreshing its
 * last interaction time; a failed open marks the device type removed instead. Payment state events
 * from the shared device are relayed to this instance's subscribers. Activate and Deactivate
 * handle COM registration of the bundled ECR library.
 */
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Handlers.Requests.Kiosks;
using Galdelin.Kiosk.Data.Model.Kiosks;
using Interfaces.DB;
using Interfaces.Device;
using Interfaces.PosTerminal;
using Interfaces.PosTerminal.Events;
using Interfaces.PosTerminal.Models;
using Garvifen.BusinessObjects.Payments;
using MediatR;
using Microsoft.Extensions.Logging;
using SettingsConfig;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Threading;

namespace DeviceManager.Pos;

public class PosPaymentManager : DeviceManagerBase<IPosTerminal>, IPosPaymentManager, IDisposable
{
    private readonly SettingsManager _settingsManager;
    private readonly IDeviceSearchManager<IPosTerminal> _posTerminal;
    private readonly IDBKioskDeviceManager _dBKioskDeviceManager;
    private readonly IMediator _mediator;

    /// <summary>
    /// Pos not implemented for current device, dummy return
    /// </summary>
    protected const bool NotImplemented = true;

    /// <summary>
    /// Static, so the serial read by one instance is shared by every instance in the process; only
    /// GetSerial assigns it.
    /// </summary>
    private static string _lastSerial;

    /// <summary>
    /// The x64 or x86 subfolder is chosen by the bitness of the running process, not of the OS.
    /// </summary>
    private static readonly string EcrLibPath = Path.Combine(
        AppContext.BaseDirectory, "Libs", "PosLibs", "Windows",
        Environment.Is64BitProcess ? "x64" : "x86", "ECRcommX.dll");

    public string LastSerial
    {
        get => _lastSerial;
        private set => _lastSerial = value;
    }

    public event EventHandler<PaymentStateEventArgs> PaymentStateChanged;

    public PosPaymentManager(
        ILogger<IPosTerminal> logger,
        SettingsManager settingsManager,
        IDBKioskDeviceManager dBKioskDeviceManager,
        IDeviceSearchManager<IPosTerminal> posTerminal,
        IMediator mediator)
        : base(logger, mediator, posTerminal)
    {
        _settingsManager = settingsManager;
        _posTerminal = posTerminal;
        _dBKioskDeviceManager = dBKioskDeviceManager;
        _mediator = mediator;

        // Removing before adding keeps this instance's handler attached at most once on the shared
        // device.
        posTerminal.Device.PaymentStateChanged -= PosTerminalOnPaymentStateChanged;
        posTerminal.Device.PaymentStateChanged += PosTerminalOnPaymentStateChanged;
    }

    private bool UsePos => _settingsManager.Settings.DeviceSettings.UsePosTerminal && !NotImplemented;

    public bool IsBusy => UsePos && DeviceManager.IsBusy;

    public bool Ping()
    {
        // closePort is true, so a port opened just for the ping is closed again, while an already
        // initialized device stays open. A failed open or a caught exception yields false.
        bool ok = SendCommand(() => DeviceManager.Device.Ping(), out var sent, closePort: true);

        if (UsePos)
            _mediator.Send(new AddEventLog(EventSource.SystemPOS, ok ? EventCode.Connect : EventCode.Disconnect)).RunSync();

        return ok;
    }

    /// <summary>
    /// isOpenForPayment flags a payment operation on the device before opening and clears the flag
    /// again if the open fails. needPing is passed to the search manager's Open and also decides
    /// whether a Connect or Disconnect event is logged.
    /// </summary>
    public bool Open(bool isOpenForPayment = false, bool needPing = false)
    {
        if (isOpenForPayment)
        {
            DeviceManager.Device.SeveldeNixOperation();
        }

        // An already initialized device counts as open without calling Open again, and the serial
        // check still runs.
        bool open = DeviceManager.Device.IsInitialized || DeviceManager.Open(needPing);

        if (open)
        {
            CheckSerial();
        }
        else
        {
            // A failed open records a removal time for the whole device type in the database.
            _dBKioskDeviceManager.SetTimeRemove(DeviceManager.Device.DeviceType);
        }

        if (isOpenForPayment && !open)
        {
            DeviceManager.Device.UnseveldeNixOperation();
        }


        if (UsePos && needPing)
            _mediator.Send(new AddEventLog(EventSource.SystemPOS, open ? EventCode.Connect : EventCode.Disconnect)).RunSync();

        return open;
    }

    /// <summary>
    /// Same steps as Open with awaited database and mediator calls; the serial read inside
    /// CheckSerialAsync is still synchronous.
    /// </summary>
    public async Task<bool> OpenAsync(bool isOpenForPayment = false, bool needPing = false, CancellationToken token = default)
    {
        if (isOpenForPayment)
        {
            DeviceManager.Device.SeveldeNixOperation();
        }

        bool isOpened = DeviceManager.Device.IsInitialized || await DeviceManager.OpenAsync(needPing, token);

        if (isOpened)
        {
            await CheckSerialAsync(token);
        }
        else
        {
            await _dBKioskDeviceManager.SetTimeRemoveAsync(DeviceManager.Device.DeviceType, token);
        }

        if (isOpenForPayment && !isOpened)
        {
            DeviceManager.Device.UnseveldeNixOperation();
        }

        if (UsePos && needPing)
            await _mediator.Send(new AddEventLog(EventSource.SystemPOS, isOpened ? EventCode.Connect : EventCode.Disconnect));

        return isOpened;
    }

    /// <summary>
    /// On Linux it returns false without trying. A missing library file is logged and gives false,
    /// and any exception from registration is logged and gives false.
    /// </summary>
    public bool Activate()
    {
        try
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                return false;

            if (File.Exists(EcrLibPath))
            {
                return ComAssemblyManager.Register(EcrLibPath);
            }

            Logger.LogError("File.Exists(" + EcrLibPath + ") = false");
            return false;
        }
        catch (Exception e)
        {
            Logger.LogError(e, e.Message);
            return false;
        }
    }

    public bool Deactivate()
    {
        try
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                return false;

            return ComAssemblyManager.Unregister(EcrLibPath);
        }
        catch (Exception e)
        {
            Logger.LogError(e, e.Message);
            return false;
        }
    }

    public bool UpdateFirmware()
    {
        return SendCommand(() => DeviceManager.Device.UpdateFirmware(), out bool sent);
    }

    /// <summary>
    /// Calls the device directly, without SendCommand, so no port is opened or closed here.
    /// </summary>
    public void Abort()
    {
        DeviceManager.Device.Abort();
    }

    public bool CheckConnection()
    {
        return SendCommand(() => DeviceManager.Device.CheckConnection(60), out bool sent);
    }

    public string GetModel()
    {
        return SendCommand(() => DeviceManager.Device.GetModel(), out bool sent);
    }

    public string GetSerial()
    {
        // Stored in the shared LastSerial even when the command fails, in which case the value is
        // null from SendCommand's default.
        LastSerial = SendCommand(() => DeviceManager.Device.GetSerial(), out bool sent);

        return LastSerial;
    }

    /// <summary>
    /// closePort is false, so a port opened for the purchase stays open for the following Confirm,
    /// which closes it. A failed open returns the ErrorPurchase result. An exception escapes
    /// SendCommand only when the device was already initialized; that case is logged, recorded as a
    /// device error event and mapped to PosDeviceIsNotReady.
    /// </summary>
    public PaymentOperationResult Purchase(decimal sum, decimal commissionSum, byte merchantId)
    {
        try
        {
            return SendCommand(() =>
            {
                Logger.LogInformation("Performing Purchase..");
                return DeviceManager.Device.Purchase(sum, commissionSum, merchantId);
            }, out var sent, new PaymentOperationResult(isCanceled: false, (int)PurchaseResultCode.ErrorPurchase), closePort: false);

        }
        catch (Exception e)
        {
            Logger.LogError("Ошибка. POS терминал не готов принимать платежи.");
            Logger.LogError(e, e.Message);
            _mediator.Send(new AddEventLog(EventSource.SystemPOS, EventCode.DeviceErrorOccurred)).RunSync();
            return new PaymentOperationResult(isCanceled: false, (int)PurchaseResultCode.PosDeviceIsNotReady);
        }
        finally
        {
            Logger.LogInformation("Performing Purchase Finished");
        }
    }

    /// <summary>
    /// Uses the default closePort, so a port SendCommand opens here is closed afterwards; failures
    /// are handled the same way as in Purchase.
    /// </summary>
    public PaymentOperationResult Confirm(PaymentInfo paymentInfo)
    {
        try
        {
            return SendCommand(() =>
            {
                Logger.LogInformation("Performing Confirm..");
                return DeviceManager.Device.Confirm(paymentInfo);
            }, out var sent, new PaymentOperationResult(isCanceled: false, (int)PurchaseResultCode.ErrorPurchase));

        }
        catch (Exception e)
        {
            Logger.LogError("Ошибка. POS терминал не готов принимать платежи.");
            Logger.LogError(e, e.Message);
            _mediator.Send(new AddEventLog(EventSource.SystemPOS, EventCode.DeviceErrorOccurred)).RunSync();
            return new PaymentOperationResult(isCanceled: false, (int)PurchaseResultCode.PosDeviceIsNotReady);
        }
        finally
        {
            Logger.LogInformation("Performing Confirm Finished");
        }
    }

    /// <summary>
    /// Errors while closing are swallowed, so disposal does not throw.
    /// </summary>
    public void Dispose()
    {
        _posTerminal.Device.PaymentStateChanged -= PosTerminalOnPaymentStateChanged;

        try
        {
            DeviceManager.Close();
        }
        catch (Exception)
        {
        }
    }

    private void PosTerminalOnPaymentStateChanged(object sender, PaymentStateEventArgs e)
    {
        PaymentStateChanged?.Invoke(this, e);
    }

    /// <summary>
    /// Reads the serial only if none is cached, looks up the matching PosTerminal row and stops if
    /// there is none. The row is refreshed when it has no interaction time, is marked removed, or
    /// was last touched 15 or more minutes ago. For example, a last interaction at 10:00 UTC
    /// qualifies at 10:15 but not at 10:14. On refresh the serial is re-read unless it was just
    /// read, and a removed row is re-added from its own fields. The interaction time is then
    /// updated under LastSerial.
    /// </summary>
    private void CheckSerial()
    {
        var gettedSerial = false;

        if (string.IsNullOrEmpty(LastSerial))
        {
            GetSerial();
            gettedSerial = true;
        }

        KioskDevice kioskDevice = _dBKioskDeviceManager.GetKioskDevicesBySerial(DeviceType.PosTerminal, LastSerial);
        if (kioskDevice == null)
        {
            return;
        }

        if (!kioskDevice.LastInteractionTime.HasValue ||
            kioskDevice.TimeRemoved.HasValue || (kioskDevice.LastInteractionTime.HasValue &&
                                                 kioskDevice.LastInteractionTime.Value.AddMinutes(15) <=
                                                 DateTime.UtcNow))
        {
            if (!gettedSerial)
            {
                GetSerial();
            }

            if (kioskDevice.TimeRemoved.HasValue)
            {
                _dBKioskDeviceManager.AddToKioskDevices(kioskDevice.Type, kioskDevice.Model, kioskDevice.Serial,
                    kioskDevice.Description, false, null);
                // This lookup by LastSerial supplies the row whose Id the update below uses.
                kioskDevice = _dBKioskDeviceManager.GetKioskDevicesBySerial(DeviceType.PosTerminal, LastSerial);
            }

            _dBKioskDeviceManager.UpdateLastInteractionTime(kioskDevice.Id, LastSerial);
        }
    }

    /// <summary>
    /// Same rule as CheckSerial, with awaited database calls.
    /// </summary>
    private async Task CheckSerialAsync(CancellationToken token = default)
    {
        var gettedSerial = false;

        if (string.IsNullOrEmpty(LastSerial))
        {
            GetSerial();
            gettedSerial = true;
        }

        KioskDevice kioskDevice = await _dBKioskDeviceManager.GetKioskDevicesBySerialAsync(DeviceType.PosTerminal, LastSerial, token);
        if (kioskDevice is null)
        {
            return;
        }

        if (!kioskDevice.LastInteractionTime.HasValue ||
            kioskDevice.TimeRemoved.HasValue || (kioskDevice.LastInteractionTime.HasValue &&
                                                 kioskDevice.LastInteractionTime.Value.AddMinutes(15) <=
                                                 DateTime.UtcNow))
        {
            if (!gettedSerial)
            {
                GetSerial();
            }

            if (kioskDevice.TimeRemoved.HasValue)
            {
                await _dBKioskDeviceManager.AddToKioskDevicesAsync(kioskDevice.Type, kioskDevice.Model, kioskDevice.Serial,
                    kioskDevice.Description, false, null, token);

                kioskDevice = await _dBKioskDeviceManager.GetKioskDevicesBySerialAsync(DeviceType.PosTerminal, LastSerial, token);
            }

            await _dBKioskDeviceManager.UpdateLastInteractionTimeAsync(kioskDevice.Id, LastSerial, token);
        }
    }
}
