/*
 * Base for result requests that may carry an override certificate, which the parameterless
 * constructor leaves null; only derived types can change it.
 */
using System.Security.Cryptography.X509Certificates;
using Garvifen.BusinessObjects.Kiosk;

namespace Galdelin.Kiosk.Processing.Mediator.Requests.Base;

public class BaseResultRequest
{
    public X509Certificate2? OverrideCertifate { get; protected set; }

    public BaseResultRequest()
    {
        
    }

    public BaseResultRequest(X509Certificate2 overrideCertifate) 
    {
        OverrideCertifate = overrideCertifate ?? null;
    }
}
