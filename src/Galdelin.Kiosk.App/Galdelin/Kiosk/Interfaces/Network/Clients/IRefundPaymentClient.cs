/*
 * Covers refund requests and SMS confirmation of refunds, each with its own request and response
 * types.
 */
using Garvifen.BusinessObjects.RefundPaymentData;

namespace Galdelin.Kiosk.Interfaces.Network.Clients;

public interface IRefundPaymentClient
{
    Task<RefundPaymentsResponse> RefundPaymentAsync(RefundPaymentsRequest request, CancellationToken token = default);
    Task<RefundSmsConfirmResponse> RefundPaymentSmsConfirmAsync(RefundSmsConfirmRequest request, CancellationToken token = default);
}
