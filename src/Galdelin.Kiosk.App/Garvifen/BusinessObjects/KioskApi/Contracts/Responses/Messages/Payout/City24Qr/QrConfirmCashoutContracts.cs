/*
 * Push request and response for confirming a QR cashout: the request adds an optional NcpId to the
 * inherited pay ids, and the response adds whether payout is allowed plus a bank message and its
 * error flag.
 */
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Messages.Base;

namespace Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Messages.Payout.City24Qr
{
    public class QrConfirmCashoutRequest : BasePushRequest
    {
        public int? NcpId { get; set; }
    }

    public class QrConfirmCashoutResponse : BasePushResponse
    {
        public bool PayoutAllowed { get; set; }

        /// <summary>
        /// Bank message
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Flag showing that message is an error message
        /// </summary>
        public bool IsErrorMessage { get; set; }
    }
}
