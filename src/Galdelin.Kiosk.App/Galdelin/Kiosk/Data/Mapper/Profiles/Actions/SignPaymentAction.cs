/*
 * After-map action that signs the mapped business payment with the certificate manager once
 * mapping has filled its members.
 */
using AutoMapper;
using Galdelin.Kiosk.Data.Model.Payments;
using Interfaces.Certificates;

namespace Galdelin.Kiosk.Data.Mapper.Profiles.Actions;

public class SignPaymentAction : IMappingAction<Payment, Garvifen.BusinessObjects.Payments.Payment>
{
    private readonly ICertificateManager _cert;

    public SignPaymentAction(ICertificateManager cert)
    {
        _cert = cert;
    }
    public void Process(Payment? src, Garvifen.BusinessObjects.Payments.Payment? dest, ResolutionContext context)
    {
        // With no stored payment the action returns without signing.
        if (src == null) return;
        _cert.SignPayment(dest);
    }
}
