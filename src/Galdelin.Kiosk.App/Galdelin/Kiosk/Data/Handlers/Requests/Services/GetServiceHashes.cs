/*
 * Asks for the hash of each service by its id.
 */
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Requests.Services;

public class GetServiceHashes : IRequest<Dictionary<int, string>>
{
}
