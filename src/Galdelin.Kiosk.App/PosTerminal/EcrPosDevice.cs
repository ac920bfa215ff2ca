/*
 * Base of the card terminal drivers that speak through the ECR library: one library session per
 * driver, opened by COM port or by IP address and port. Response code 00 approves a purchase and
 * any other code declines it; a purchase the terminal does not answer, or one run while closed,
 * is an ErrorPurchase. Confirm books the approved purchase, Settlement closes the terminal's day,
 * and the library's progress is raised as PaymentStateChanged. Brands differ in DeviceType and in
 * the model name they report.
 */
using Ecr.StandIn;
using Galdelin.Kiosk.Data.Enums;
using Garvifen.BusinessObjects.Payments;
using Interfaces.PosTerminal;
using Interfaces.PosTerminal.Enums;
using Interfaces.PosTerminal.Events;
using Interfaces.PosTerminal.Models;
using Microsoft.Extensions.Logging;

namespace PosTerminal;

public abstract class EcrPosDevice : IPosDevice
{
    protected readonly ILogger Logger;
    private readonly EcrTerminal _ecr = new();

    protected EcrPosDevice(ILogger logger)
    {
        Logger = logger;
        _ecr.Progress += progress => PaymentStateChanged?.Invoke(this, new PaymentStateEventArgs(progress switch
        {
            EcrProgress.WaitingForCard => PosOperationStatus.WaitingForCard,
            EcrProgress.CardRead => PosOperationStatus.CardWasRead,
            _ => PosOperationStatus.AuthorizationInProgress
        }));
    }

    public abstract DeviceType DeviceType { get; }

    /// <summary>The model name the terminal reports.</summary>
    protected abstract string ModelName { get; }

    public bool IsOpen => _ecr.IsOpen;

    public event EventHandler<PaymentStateEventArgs> PaymentStateChanged;

    public bool Open(byte comPort) => _ecr.OpenSerial(comPort, ModelName);

    public bool Open(string ipAddress, string port) => _ecr.OpenTcp(ipAddress, port, ModelName);

    public void Close() => _ecr.Close();

    public string GetModel() => _ecr.IsOpen ? _ecr.Model : null;

    public string GetSerial() => _ecr.IsOpen ? _ecr.SerialNumber : null;

    public bool Ping() => _ecr.Ping();

    public PaymentOperationResult Purchase(decimal sum, decimal commissionSum, byte merchantId)
    {
        var code = _ecr.Purchase(sum, commissionSum, merchantId);
        Logger.LogInformation($"{ModelName}: purchase {sum} + {commissionSum}, merchant {merchantId}, response {code ?? "none"}");

        var result = code switch
        {
            null => PurchaseResultCode.ErrorPurchase,
            EcrTerminal.Approved => PurchaseResultCode.Success,
            _ => PurchaseResultCode.Declined
        };
        return new PaymentOperationResult(isCanceled: false, (int)result);
    }

    public PaymentOperationResult Confirm(PaymentInfo paymentInfo)
    {
        var confirmed = _ecr.Confirm();
        return new PaymentOperationResult(isCanceled: false,
            (int)(confirmed ? PurchaseResultCode.Success : PurchaseResultCode.ErrorPurchase));
    }

    /// <summary>A null merchant settles the terminal's default merchant, 0.</summary>
    public bool Settlement(byte? merchantId)
    {
        var done = _ecr.Settlement(merchantId ?? 0);
        if (done)
        {
            Logger.LogInformation($"{ModelName}: settlement, {_ecr.DayCount} sales, total {_ecr.DayTotal}");
        }

        return done;
    }

    public void Abort() => _ecr.Abort();

    /// <summary>The ECR library has no firmware update.</summary>
    public bool UpdateFirmware() => false;
}
