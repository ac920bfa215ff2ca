/*
 * Holds the state of one refund flow: payment number, phone, one-time code, the payments found and
 * a counter of code sends. The settable properties raise PropertyChanged only when the value
 * actually changes. Clear returns everything to its empty state. CanGenerateOtp compares the
 * counter with a kiosk setting. The class itself only reads and resets the counter and never
 * increments it.
 */
using System.Collections.Generic;
using System.ComponentModel;
using JetBrains.Annotations;
using Galdelin.Kiosk.Common.Interfaces.ClienveldeNix;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Interfaces.Providers;
using MediatR;

namespace Galdelin.Kiosk.Processing.Refund
{
    public class RefundContext : IRefundContext
    {
        private IMediator _mediator;
        private IKioskPropertyProvider _kioskPropertyProvider;

        /// <summary>
        /// Read from the kiosk properties on every access, with a default of 1.
        /// </summary>
        protected int SMSCodesResendsAmount => _kioskPropertyProvider.GetInt(KioskPropertyKeys.SMSCodesResendsAmount, 1);

        private long _payId;
        private string _phoneNumber;
        private string _otpCode;

        private List<IClienveldeNix> _refundedPayments = new List<IClienveldeNix>();

        public RefundContext(IMediator mediator, IKioskPropertyProvider kioskPropertyProvider)
        {
            _mediator = mediator;
            _kioskPropertyProvider = kioskPropertyProvider;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public long PayId
        {
            get => _payId;
            set
            {
                if (_payId == value)
                    return;
                _payId = value;
                NotifyPropertyChanged(nameof(PayId));
            }
        }
        
        public string PhoneNumber
        {
            get => _phoneNumber;
            set
            {
                if (_phoneNumber == value)
                    return;
                _phoneNumber = value;
                NotifyPropertyChanged(nameof(PhoneNumber));
            }
        }

        public string OtpCode
        {
            get => _otpCode;
            set
            {
                if (_otpCode == value)
                    return;
                _otpCode = value;
                NotifyPropertyChanged(nameof(OtpCode));
            }
        }

        /// <summary>
        /// The getter never returns null, because the field starts with a list and the setter turns
        /// null into a new empty list. Assigning the same instance raises nothing.
        /// </summary>
        public List<IClienveldeNix> RefundedPayments
        {
            get => _refundedPayments;
            set
            {
                if (ReferenceEquals(_refundedPayments, value))
                    return;

                _refundedPayments = value ?? new List<IClienveldeNix>();
                NotifyPropertyChanged(nameof(RefundedPayments));
            }
        }

        /// <summary>
        /// Has no backing notification, so changes to it raise no PropertyChanged.
        /// </summary>
        public byte GenOtpAttempts { get; set; }

        public void Clear()
        {
            PayId = 0;
            PhoneNumber = null;
            OtpCode = null;
            GenOtpAttempts = 0;
            // Empties the existing list in place. Because the reference does not change, no
            // RefundedPayments notification is raised.
            RefundedPayments?.Clear();
        }

        /// <summary>
        /// With the default of 1, the check is true at 0 attempts and false once the counter
        /// reaches 1.
        /// </summary>
        public bool CanGenerateOtp() => GenOtpAttempts < SMSCodesResendsAmount;

        [NotifyPropertyChangedInvocator]
        protected void NotifyPropertyChanged(string name)
        {
            var eventHandler = PropertyChanged;
            
            if (PropertyChanged is null || eventHandler is null)
                return;
            
            eventHandler.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
