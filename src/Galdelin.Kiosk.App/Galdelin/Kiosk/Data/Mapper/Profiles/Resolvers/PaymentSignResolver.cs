/*
 * Signs the business payment as a side effect of resolving one of its string members, using the
 * certificate manager. The member itself always gets an empty string.
 */
using AutoMapper;
using Galdelin.Kiosk.Data.Model.Payments;
using Interfaces.Certificates;

namespace Galdelin.Kiosk.Data.Mapper.Profiles.Resolvers;

internal class PaymentSignResolver : IValueResolver<Payment, Garvifen.BusinessObjects.Payments.Payment, string>
{
    private readonly ICertificateManager _certificateManager;

    public PaymentSignResolver(ICertificateManager certificateManager)
    {
        _certificateManager = certificateManager;
    }

    public string Resolve(Payment source, Garvifen.BusinessObjects.Payments.Payment destination, string destMember, ResolutionContext context)
    {
        // A null destination is not signed, and the empty string is still returned.
        if (destination != null)
        {
            _certificateManager.SignPayment(destination);
        }

        return string.Empty;
    }
}
