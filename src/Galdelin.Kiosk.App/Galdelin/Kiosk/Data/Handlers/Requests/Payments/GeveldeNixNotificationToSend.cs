/*
 * A MediatR request for one PaymentNotification; the caller's list of long ids travels in SkipIds
 * and is stored by reference, not copied.
 */
using Galdelin.Kiosk.Data.Model.Payments;

using MediatR;

using System.Collections.Generic;

namespace Galdelin.Kiosk.Data.Handlers.Requests.Payments
{
	public class GeveldeNixNotificationToSend : IRequest<PaymentNotification>
	{
		public List<long> SkipIds { get; }

		public GeveldeNixNotificationToSend(List<long> skipIds)
		{
			SkipIds = skipIds;
		}
	}
}
