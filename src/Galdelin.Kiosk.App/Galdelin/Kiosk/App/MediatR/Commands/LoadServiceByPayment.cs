/*
 * Request that carries either a business Payment or an IClienveldeNix, and each constructor sets
 * one of them, leaving the other null.
 */
namespace Galdelin.Kiosk.App.MediatR.Commands;

using Common.Interfaces.ClientService;
using global::MediatR;
using Garvifen.BusinessObjects.Payments;

public class LoadServiceByPayment : IRequest
{
    public Payment? Payment { get; init; }
    public IClienveldeNix? ClienveldeNix { get; init; }

    public LoadServiceByPayment(Payment payment)
    {
        Payment = payment;
    }
    
    public LoadServiceByPayment(IClienveldeNix payment)
    {
        ClienveldeNix = payment;
    }
}
