/*
 * The network traffic counted per period: reading and adding to a period, and sending it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Galdelin.Kiosk.Data.Model.Kiosks;

namespace Interfaces.DB
{
    public interface IDBTrafficManager
    {
        long GetTrafficByPeriod(DateTime period);
        Task<KioskTraffic> GetTrafficToSendAsync(DateTime period, CancellationToken token = default);
        Task MarkTrafficAsSentAsync(long kioskTrafficId, CancellationToken token = default);
        Task UpdateTrafficByPeriodAsync(DateTime period, long value, CancellationToken token = default);
        Task DeleteTrafficWithSendDateBeforeAsync(DateTime dateTime, CancellationToken cancellationToken);
    }
}
