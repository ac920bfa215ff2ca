/*
 * The kiosk's money intake as the screens, devices and commands use it: the bill validator and
 * the printers, the receiver's state and error flags, receiving money into the current payments
 * and closing them, printing their checks, and the events that report each step.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Garvifen.BusinessObjects.KioskApi.Data.Receipt;
using Garvifen.BusinessObjects.Payments;
using Garvifen.BusinessObjects.PR;
using Interfaces.CashValidator;
using Interfaces.CashValidator.Enums;
using Interfaces.PaymentReceiver.Event;
using Interfaces.Printers;
using Interfaces.Printers.Enum;
using PaymentNotification = Galdelin.Kiosk.Data.Model.Payments.PaymentNotification;

namespace Galdelin.Kiosk.Common
{
    public interface IPaymentsReceiver : INotifyPropertyChanged
    {
        ICashValidator Validator { get; }
        List<IPrinter> Printers { get; }
        IPrinter DefaultPrinter { get; }
        PrinterState PrinterState { get; }
        PrState State { get; set; }
        PR_ERROR_TYPE ErrorType { get; }
        bool CanTestPrint { get; set; }
        bool CanSearchPrinter { get; set; }
        bool ServiceMenuActive { get; set; }
        bool InWaitClosePayments { get; set; }
        bool HasDeviceCommunicationError { get; set; }
        bool IsCassettedRemoved { get; set; }
        string? PaymentReceiverError { get; set; }
        decimal? ChangeAmount { get; }
        decimal? CurrentDenomination { get; }
        bool CanPayout { get; }

        event EventHandler StateError;
        event EventHandler StateIdle;
        event EventHandler ServiceUnavailable;
        event EventHandler PaymentAllowed;
        event EventHandler PaymentProhibited;
        event EventHandler<NeedCompletePaymentArgs> NeedCompletePayment;
        event EventHandler<PaymentEventArgs> BillAccepted;
        event EventHandler PaymentOkClosed;
        event EventHandler PaymentCancelClosed;
        event EventHandler ValidatorIdle;
        event EventHandler ValidatorBusy;
        event EventHandler<NominalEventArgs> BillIncorrect;
        event EventHandler<StateChangedEventArgs> StateChanged;
        event EventHandler OnNeedFinalizePayments;

        Task InitializeValidator(int? nextAttemptToFindValidator = default);
        Task InitializeValidator(Validators device, string port, int? nextAttemptToFindValidator = default, CancellationToken token = default);
        void SearchPrinters();
        void SearchPrintersSync();
        void SetErrorType(PR_DEVICE_ERROR_TYPE setErrorType, bool set);
        void SetErrorType(PR_ERROR_TYPE setErrorType, bool set, bool needToUpdateLastErrorType = true);
        void HoldBillInfinite();
        Task BeginReceiveAsync(CancellationToken token);
        Task ContinueReceiveAsync(CancellationToken token = default);
        Task PauseReceiveAsync();
        Task<bool> CompleteReceiveAsync(CancellationToken cancellationToken, bool force = false, bool ncp = false);
        bool CouldBeClosed();
        void PayAndCloseCurrentItem(bool printChecks = false);
        Task LoadFinalPageAsync(ICollection<IClienveldeNix> clientServices, CancellationToken cancellationToken = default);
        Task PrintChecksAsync(IEnumerable<string> checks, CancellationToken token);
        Task<IEnumerable<PaymentReceipt>> GeveldeNixReceiptsAsync(IEnumerable<long> payIds, CancellationToken token);
        Task<bool> SendPaymentNotification(PaymentNotification paymentNotification);
        Task ClearAllImportantVarsAsync(CancellationToken token = default);
        bool MoveAllBillsFromPayoutToStacker(out string error, PrState prState = PrState.PR_CASHBOX_DROP);
        void TryInstallNewCassette();
    }
}
