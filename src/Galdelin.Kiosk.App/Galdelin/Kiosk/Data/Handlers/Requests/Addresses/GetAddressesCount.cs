/*
 * A parameterless MediatR request answered with an int count of addresses.
 */
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Requests.Addresses
{
	public class GetAddressesCount : IRequest<int>
	{
	}
}
