/*
 * One brand's card terminal driver behind IPosTerminal: opens the terminal by COM port number or
 * by IP address and port, reads its model and serial, runs a purchase, its confirmation, the
 * settlement and an abort, and reports the progress of a purchase.
 */
using System;
using Galdelin.Kiosk.Data.Enums;
using Garvifen.BusinessObjects.Payments;
using Interfaces.PosTerminal.Events;
using Interfaces.PosTerminal.Models;

namespace Interfaces.PosTerminal
{
    public interface IPosDevice
    {
        DeviceType DeviceType { get; }

        bool IsOpen { get; }

        event EventHandler<PaymentStateEventArgs> PaymentStateChanged;

        bool Open(byte comPort);

        bool Open(string ipAddress, string port);

        void Close();

        string GetModel();

        string GetSerial();

        bool Ping();

        PaymentOperationResult Purchase(decimal sum, decimal commissionSum, byte merchantId);

        PaymentOperationResult Confirm(PaymentInfo paymentInfo);

        bool Settlement(byte? merchantId);

        void Abort();

        bool UpdateFirmware();
    }
}
