/*
 * A Unit-returning MediatR request that carries a list of BillAcceptInfo models as one batch; the
 * list reference is kept as passed, not copied.
 */
using Galdelin.Kiosk.Data.Model.Payments;

using MediatR;

using System.Collections.Generic;

namespace Galdelin.Kiosk.Data.Handlers.Requests.Payments
{
    public class UpdateBillAcceptInfos : IRequest<Unit>
    {
		public UpdateBillAcceptInfos(List<BillAcceptInfo> billAcceptInfos)
		{
			BillAcceptInfos = billAcceptInfos;
		}

		public List<BillAcceptInfo> BillAcceptInfos { get; }
	}
}
