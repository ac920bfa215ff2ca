/*
 * Request and response shapes for refunding a payment in two steps, confirmed by a one-time code.
 * RefundPaymentsRequest names the payment, kiosk and phone number, and its response gives the
 * ConfirmMethod. RefundSmsConfirmRequest then adds the OtpCode, and its response lists each
 * refunded payment with its receipt. Both responses inherit Result, Error, ErrorMessage and
 * NeedEndRefund from BaseRefundResponse.
 */
using System.Collections.Generic;

namespace Garvifen.BusinessObjects.RefundPaymentData
{
	public class BaseRefundResponse
	{
		public BaseRefundResponse()
		{
		}

		/// <summary>
		/// Every parameter is optional, so a call with no arguments matches the parameterless
		/// constructor instead of this one.
		/// </summary>
		public BaseRefundResponse(bool result = false, string error = null, string errorMessage = null)
		{
			Result = result;
			Error = error;
			ErrorMessage = errorMessage;
		}

		public bool Result { get; set; }
		public string Error { get; set; }
		public string ErrorMessage { get; set; }
		/// <summary>
		/// No constructor sets NeedEndRefund, so it stays null unless assigned.
		/// </summary>
		public bool? NeedEndRefund { get; set; }
	}

	public class RefundPaymentsRequest
	{
		public long PayId { get; set; }
		public string PhoneNumber { get; set; }
		public int KioskId { get; set; }
	}

	public class RefundPaymentsResponse : BaseRefundResponse
	{
		public RefundPaymentsResponse()
		{
		}

		public RefundPaymentsResponse(bool result = false, string error = null, string errorMessage = null, RefundConfirmOtpMehtod confirmMethod = RefundConfirmOtpMehtod.Unknown)
			: base(result, error, errorMessage)
		{
			ConfirmMethod = confirmMethod;
		}

		public RefundConfirmOtpMehtod ConfirmMethod { get; set; }
	}

	public class RefundSmsConfirmRequest
	{
		public long PayId { get; set; }
		public int KioskId { get; set; }
		public string PhoneNumber { get; set; }
		public string OtpCode { get; set; }
	}

	public class RefundSmsConfirmResponse : BaseRefundResponse
	{
		public RefundSmsConfirmResponse()
		{
		}

		public RefundSmsConfirmResponse(bool result = false, string error = null, string errorMessage = null)
			: base(result, error, errorMessage)
		{
		}

		public List<RefundPayment> RefundedPayments { get; set; }
	}

	public class RefundPayment
	{
		public long PayId { get; set; }
		public long RefundId { get; set; }
		public string Receipt { get; set; }
	}
}
