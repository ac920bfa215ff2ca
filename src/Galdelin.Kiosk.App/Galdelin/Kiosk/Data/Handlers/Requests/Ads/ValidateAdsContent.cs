/*
 * A parameterless MediatR request whose handler answers with an int result.
 */
using MediatR;


namespace Galdelin.Kiosk.Data.Handlers.Requests.Ads
{
    public class ValidateAdsContent : IRequest<int> { }
}
