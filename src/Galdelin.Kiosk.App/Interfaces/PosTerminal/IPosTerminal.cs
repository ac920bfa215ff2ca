/*
 * Low-level card terminal device reached either by a COM port number or by an IP address and port,
 * both of the latter given as strings. It runs purchase, confirm, settlement and abort, reports
 * progress through PaymentStateChanged, and marks a payment operation with a Set and Unset pair.
 */
using Galdelin.Kiosk.Data.Enums;
using Interfaces.Device;
using Garvifen.BusinessObjects.Payments;
using Interfaces.PosTerminal.Events;
using Interfaces.PosTerminal.Models;
using Garvifen.BusinessObjects.Payments;
using System;

namespace Interfaces.PosTerminal
{
    public interface IPosTerminal : IDevice, IDisposable
    {
        PaymentOperationResult Purchase(decimal sum, decimal commissionSum, byte merchantId);

        bool IsBusy { get; }

        /// <summary>
        /// Unlike the parameterless CheckConnection of IPosPaymentManager, this one takes a
        /// timeout.
        /// </summary>
        bool CheckConnection(int timeout);

        void SeveldeNixOperation();

        void UnseveldeNixOperation();

        void Abort();

        event EventHandler<PaymentStateEventArgs> PaymentStateChanged;

        bool Settlement(byte? merchantId);

        bool Open(byte comPort, bool needPing = false);

        bool Open(string ipAddress, string port, bool needPing = false);

        bool Ping();

        bool UpdateFirmware();

        PaymentOperationResult Confirm(PaymentInfo paymentInfo);

        DeviceType DeviceType { get; }
    }
}
