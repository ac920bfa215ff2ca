/*
 * A parameterless MediatR request whose handler returns a list of EventLog models.
 */
using Galdelin.Kiosk.Data.Model.Kiosks;

using MediatR;

using System.Collections.Generic;

namespace Galdelin.Kiosk.Data.Handlers.Requests.Kiosks;

public class GetEventLogsReadyToSend : IRequest<List<EventLog>>
{
}
