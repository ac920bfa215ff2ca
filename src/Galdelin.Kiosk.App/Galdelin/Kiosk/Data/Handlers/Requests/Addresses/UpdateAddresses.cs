/*
 * A Unit-returning MediatR request that passes a list of Address models to its handler and keeps
 * the list reference as given.
 */
using Galdelin.Kiosk.Data.Model;

using MediatR;

using System.Collections.Generic;

namespace Galdelin.Kiosk.Data.Handlers.Requests.Addresses
{
	public class UpdateAddresses : IRequest<Unit>
	{
		public List<Address> Addresses { get; }

		public UpdateAddresses(List<Address> addresses)
		{
			this.Addresses = addresses;
		}
	}
}
