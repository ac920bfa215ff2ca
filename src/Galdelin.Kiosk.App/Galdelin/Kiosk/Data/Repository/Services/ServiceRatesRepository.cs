/*
 * Counts payments per service id in ServiceRates and reads those counts back untracked.
 * AddPaymentAsync inserts or increments a row, and its wrapper logs any exception instead of
 * passing it on to the caller.
 */
using Galdelin.Kiosk.Data.Model.Services;
using Galdelin.Kiosk.Data.Repository.Base;
using Galdelin.Kiosk.Data.Repository.Context.Factory;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Serilog;

namespace Galdelin.Kiosk.Data.Repository.Services;

public class ServiceRatesRepository(IKioskDbContextFactory kioskDbContextFactory, ILogger<ServiceRatesRepository> logger) : BaseRepository(kioskDbContextFactory)
{
    public async Task<List<ServiceRate>> GetAsync(CancellationToken token = default)
    {
        await using var context = await KioskDbContextFactory.CreateDbContextAsync(token);

        return await context.ServiceRates.AsNoTracking().ToListAsync(token);
    }

    public async Task AddPaymentAsync(int serviceId, CancellationToken cancellationToken)
    {
        // Id 0 records nothing and opens no context.
        if (serviceId == 0)
        {
            return;
        }

        await using var context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);

        var service = await context.ServiceRates.FirstOrDefaultAsync(x => x.Id == serviceId, cancellationToken);

        // The first payment for an id creates its row at 1, and later ones raise the tracked
        // count. Two payments for service 7 leave PaymentsCount at 2 after two saves.
        if (service == null)
        {
            context.ServiceRates.Add(new ServiceRate
            {
                Id = serviceId,
                PaymentsCount = 1
            });
        }
        else
        {
            service.PaymentsCount++;
        }

        await context.SaveChangesAsync(cancellationToken);
    }

    public async Task AddPaymentSafeAsync(int serviceId, CancellationToken cancellationToken)
    {
        try
        {
            await AddPaymentAsync(serviceId, cancellationToken);
        }
        catch (Exception e)
        {
            // Every exception, cancellation included, is logged here and not rethrown.
            logger.Error(e);
        }
    }
}
