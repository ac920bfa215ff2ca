/*
 * A MediatR request for one Payment, built either around a single Id or around a list of ids in
 * SkipIds.
 */
using Galdelin.Kiosk.Data.Model.Payments;

using MediatR;

using System.Collections.Generic;

namespace Galdelin.Kiosk.Data.Handlers.Requests.Payments
{
	public class GeveldeNixToSend : IRequest<Payment>
	{
		public long? Id { get; }
		public List<long> SkipIds { get; }
		public GeveldeNixToSend(long id)
		{
			Id = id;
			// SkipIds is set to an empty list here, so this form never leaves it null.
			SkipIds = [];
		}

        public GeveldeNixToSend(List<long> skipIds)
        {
            Id = null;
			SkipIds = skipIds;
        }
    }
}
