/*
 * Stores the technical breaks of the services.
 */
using Garvifen.BusinessObjects.Service;
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Objects.Requests.Services;

/// <summary>
/// MediatR request answering Unit; the breaks are kept as an IEnumerable, so a lazy sequence is not
/// run here but only when enumerated later.
/// </summary>
public class UpdateServicesInTechnicalBrakeRequest : IRequest<Unit>
{
    public IEnumerable<ServiceTechnicalBreak> ServicesTechnicalBreak { get; }

    public UpdateServicesInTechnicalBrakeRequest(IEnumerable<ServiceTechnicalBreak> servicesTechnicalBreak)
    {
        ServicesTechnicalBreak = servicesTechnicalBreak;
    }
}
