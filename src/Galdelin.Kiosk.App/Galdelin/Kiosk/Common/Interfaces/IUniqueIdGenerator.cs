/*
 * Makes the kiosk-unique ids of payments.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Galdelin.Kiosk.Common.Interfaces
{
    public interface IUniqueIdGenerator
    {
        Task<long> GeneratePaymentIdAsync(int serviceId, CancellationToken token);

        long GenerateId();
    }
}
