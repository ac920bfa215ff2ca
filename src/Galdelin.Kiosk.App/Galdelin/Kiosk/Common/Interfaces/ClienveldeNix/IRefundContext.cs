/*
 * The state of one refund: the payment, the phone and one-time code, the payments refunded and the
 * code sends used so far.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Galdelin.Kiosk.Common.Interfaces.ClientService;

namespace Galdelin.Kiosk.Common.Interfaces.ClienveldeNix
{
    public interface IRefundContext : INotifyPropertyChanged
    {
        long PayId { get; set; }

        string PhoneNumber { get; set; }

        string OtpCode { get; set; }

        List<IClienveldeNix> RefundedPayments { get; set; }

        void Clear();

        bool CanGenerateOtp();
    }
}
