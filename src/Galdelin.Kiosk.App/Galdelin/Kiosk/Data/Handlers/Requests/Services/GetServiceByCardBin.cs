/*
 * Asks for the card top-up service that serves a card number.
 */
using Galdelin.Kiosk.Data.Model.Services;
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Requests.Services;

public class GetServiceByCardBin : IRequest<Service?>
{
    public string CardBin { get; }

    public GetServiceByCardBin(string cardBin)
    {
        CardBin = cardBin;
    }
}
