/*
 * A generic poll client maps one request to one response, both bound to the base poll contracts;
 * instances are disposable.
 */
using Galdelin.Kiosk.Data.BusinessObjects.KioskApi.Poll;

namespace Galdelin.Kiosk.Interfaces.Network.Clients;

public interface IPollerClient<Request, Response> : IDisposable
    where Request : class, IBasePollRequest
    where Response : class, IBasePollResponce
{
    Task<Response> Poll(Request request, CancellationToken token = default);
}
