/*
 * Answers whether a decimal denomination can be accepted, lists the accepted bills as ints, and
 * updates them from BillAcceptInfo; the async forms take cancellation tokens.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Galdelin.Kiosk.Data.Model.Payments;

namespace Interfaces.DB
{
	public interface IDBBillsManager
	{
		bool CanAcceptBill(decimal denomination);

		Task<bool> CanAcceptBillAsync(decimal denomination,
			CancellationToken cancellationToken);

		List<int> GetAcceptedBills();

		Task<List<int>> GetAcceptedBillsAsync(CancellationToken token = default(CancellationToken));

		Task UpdateAsync(List<BillAcceptInfo> infos,
			CancellationToken cancellationToken);
	}
}
