/*
 * A parameterless MediatR request answered with an int count of kiosk properties.
 */
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Requests.Kiosks;

public class GetKioskPropertiesCount : IRequest<int>
{
   
}
