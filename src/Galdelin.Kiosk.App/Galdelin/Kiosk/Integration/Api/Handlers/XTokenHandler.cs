/*
 * Attaches the stored exchange token to each outgoing request unless the caller already set one.
 * After the reply arrives, it compares the reply's token with the one read before sending and
 * saves the reply's token when the two differ.
 */
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Repository.Kiosks;

namespace Galdelin.Kiosk.Integration.Api.Handlers
{
    public class XTokenHandler : DelegatingHandler
    {
        private readonly KioskPropertiesRepository _kioskProperties;
        private const string XTokenHeader = "X-Token";

        public XTokenHandler(KioskPropertiesRepository kioskPropertiesRepository)
        {
            _kioskProperties = kioskPropertiesRepository;
        }

        protected override async Task<HttpResponseMessage> SendAsync(
            HttpRequestMessage request,
            CancellationToken cancellationToken)
        {
            var serverToken = await _kioskProperties.GetKioskPropertyAsync(KioskPropertyKeys.KioskExternalToken, cancellationToken);

            // A token header set by the caller takes precedence, so the stored token is added only
            // when no such header is present.
            if (!request.Headers.Contains(XTokenHeader))
            {
                request.Headers.Add(XTokenHeader, serverToken);
            }

            var response = await base.SendAsync(request, cancellationToken);

            var clientTokenHeader = response?.Headers?
                .SingleOrDefault(x => x.Key == XTokenHeader).Value?
                .FirstOrDefault();

            // If the reply has no token header, or the header is empty, the stored token stays as
            // it is.
            if (!string.IsNullOrEmpty(clientTokenHeader) && clientTokenHeader != serverToken)
            {
                await _kioskProperties.UpdateKioskPropertyAsync(KioskPropertyKeys.KioskExternalToken.ToString(), clientTokenHeader, false, cancellationToken);
            }

            return response;
        }
    }
}
