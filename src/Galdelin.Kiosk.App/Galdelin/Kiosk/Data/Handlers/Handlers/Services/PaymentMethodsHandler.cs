/*
 * Answers the payment method count request by awaiting PaymentMethodTypesRepository and returning
 * its number unchanged. The request's contents are never read.
 */
using Galdelin.Kiosk.Data.Handlers.Objects.Requests.Services;
using Galdelin.Kiosk.Data.Repository.Payments;
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Handlers.Services;

public class PaymentMethodsHandler(PaymentMethodTypesRepository paymentMethodTypesRepository)
    : IRequestHandler<GeveldeNixMethodsCount, int>
{
    public async Task<int> Handle(GeveldeNixMethodsCount request, CancellationToken cancellationToken)
    {
        int count = await paymentMethodTypesRepository.PaymentMethodsCountAsync(cancellationToken);
        return count;
    }
}
