/*
 * A MediatR request with no response value that names event logs by their int ids.
 */
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Requests.Kiosks;

public class MarkEventLogsAsSent : IRequest
{
    public int[] Ids { get; }

    public MarkEventLogsAsSent(int[] ids)
    {
        Ids = ids;
    }
}
