/*
 * The card terminal the device manager drives (IPosTerminal). The brand driver (IPosDevice) is
 * chosen through PosInstaller.PosResolve from the POS type setting when the terminal is first
 * used, and every call goes to it. The terminal counts as initialized while the driver's session
 * is open, and as busy while a purchase, confirmation or settlement runs or while it is held for a
 * payment between SeveldeNixOperation and UnseveldeNixOperation.
 */
using Galdelin.Kiosk.Data.Enums;
using Garvifen.BusinessObjects.Payments;
using Interfaces.PosTerminal;
using Interfaces.PosTerminal.Events;
using Interfaces.PosTerminal.Models;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace PosTerminal;

public class PosTerminal(IServiceProvider provider, ILogger<PosTerminal> logger) : IPosTerminal
{
    private IPosDevice _device;
    private volatile bool _paymentOperation;
    private int _running;

    private IPosDevice Device
    {
        get
        {
            if (_device is null)
            {
                _device = provider.GetRequiredService<IPosDevice>();
                _device.PaymentStateChanged += OnPaymentStateChanged;
            }

            return _device;
        }
    }

    public DeviceType DeviceType => Device.DeviceType;

    public bool IsInitialized => Device.IsOpen;

    public bool? IsFound { get; set; }

    public bool IsBusy => _paymentOperation || _running > 0;

    public event EventHandler<PaymentStateEventArgs> PaymentStateChanged;

    public bool Open(byte comPort, bool needPing = false)
    {
        var opened = Device.Open(comPort) && (!needPing || Device.Ping());
        logger.LogInformation($"POS {DeviceType} COM{comPort}: {(opened ? "opened" : "not opened")}");
        return opened;
    }

    public bool Open(string ipAddress, string port, bool needPing = false)
    {
        var opened = Device.Open(ipAddress, port) && (!needPing || Device.Ping());
        logger.LogInformation($"POS {DeviceType} {ipAddress}:{port}: {(opened ? "opened" : "not opened")}");
        return opened;
    }

    public bool Ping() => Device.IsOpen && Device.Ping();

    /// <summary>False when the terminal does not answer a ping within timeout seconds.</summary>
    public bool CheckConnection(int timeout)
    {
        var ping = Task.Run(Ping);
        return ping.Wait(TimeSpan.FromSeconds(timeout)) && ping.Result;
    }

    public string GetModel() => Device.GetModel();

    public string GetSerial() => Device.GetSerial();

    public void SeveldeNixOperation() => _paymentOperation = true;

    public void UnseveldeNixOperation() => _paymentOperation = false;

    public PaymentOperationResult Purchase(decimal sum, decimal commissionSum, byte merchantId)
        => Run(() => Device.Purchase(sum, commissionSum, merchantId));

    /// <summary>Ends the payment the terminal was held for.</summary>
    public PaymentOperationResult Confirm(PaymentInfo paymentInfo)
    {
        try
        {
            return Run(() => Device.Confirm(paymentInfo));
        }
        finally
        {
            _paymentOperation = false;
        }
    }

    public bool Settlement(byte? merchantId) => Run(() => Device.Settlement(merchantId));

    public void Abort() => Device.Abort();

    public bool UpdateFirmware() => Device.UpdateFirmware();

    public void Close() => _device?.Close();

    public void Dispose()
    {
        if (_device is not null)
        {
            _device.PaymentStateChanged -= OnPaymentStateChanged;
        }

        Close();
    }

    private T Run<T>(Func<T> operation)
    {
        Interlocked.Increment(ref _running);
        try
        {
            return operation();
        }
        finally
        {
            Interlocked.Decrement(ref _running);
        }
    }

    private void OnPaymentStateChanged(object sender, PaymentStateEventArgs e) => PaymentStateChanged?.Invoke(this, e);
}
