/*
 * High-level card terminal control: open it, run a purchase and confirm it, or abort, while
 * watching progress through PaymentStateChanged. IsBusy shows a running operation, and opening
 * comes in a blocking and an async form.
 */
using System;
using Garvifen.BusinessObjects.Payments;
using Interfaces.PosTerminal.Events;
using Interfaces.PosTerminal.Models;
using Garvifen.BusinessObjects.Payments;

namespace Interfaces.PosTerminal
{
    public interface IPosPaymentManager : IDisposable
    {
        bool IsBusy { get; }

        string LastSerial { get; }

        bool Ping();

        bool Activate();

        bool Deactivate();

        void Abort();

        /// <summary>
        /// merchantId is a byte, so it ranges from 0 to 255; the commission is passed separately
        /// from the sum.
        /// </summary>
        PaymentOperationResult Purchase(decimal sum, decimal commissionSum, byte merchantId);

        PaymentOperationResult Confirm(PaymentInfo paymentInfo);

        event EventHandler<PaymentStateEventArgs> PaymentStateChanged;
        
        bool CheckConnection();

        bool UpdateFirmware();

        /// <summary>
        /// Both flags default to false, so Open() alone opens without payment mode and without a
        /// ping.
        /// </summary>
        bool Open(bool isOpenForPayment = false, bool needPing = false);

        string GetModel();

        string GetSerial();

        System.Threading.Tasks.Task<bool> OpenAsync(bool isOpenForPayment = false, bool needPing = false, System.Threading.CancellationToken token = default);
    }
}
