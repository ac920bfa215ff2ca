/*
 * Reads kiosk service data through a new database context for each call, disposed when the method
 * returns. The fallback lookup resolves only a service id from parameter and commission rows, then
 * loads the full service through GetByIdAsync and flags it. The parameter search loads active
 * services with their parameters in one query, then filters them in memory, running a commission
 * query per service when a payment method is given.
 */
using Galdelin.Kiosk.Data.Model.Services;
using Galdelin.Kiosk.Data.Repository.Base;
using Galdelin.Kiosk.Data.Repository.Interfaces;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Logging;
using Galdelin.Kiosk.Modules.SettingsConfig;
using DbServices = Galdelin.Kiosk.Interfaces.DB.IDBServices;
using Galdelin.Kiosk.Data.BusinessObjects;
using Galdelin.Kiosk.Interfaces.DB;
using Galdelin.Kiosk.Data.Enums;


namespace Galdelin.Kiosk.Data.Repository.Services
{
    public partial class ServicesRepository : BaseRepository, IServicesRepository, IDBServices
    {
        public async Task<Service?> GetDefaultFallbackServiceAsync(int withoutPayMethod = 0, CancellationToken token = default)
        {
            await using var context = await KioskDbContextFactory.CreateDbContextAsync(token);

            // Left-joins commissions so a service with no commission still qualifies; with several
            // commission rows, a service is kept when any row uses a method other than
            // withoutPayMethod, and 0 disables that filter.
            var fallbackServiceId = await (from sp in context.ServiceParams
                                           where sp.Name == DefaultCardParamName && !string.IsNullOrEmpty(sp.StringValue)
                                           join com in context.Commissions on sp.ServiceId equals com.ServiceId into commissions
                                           from commission in commissions.DefaultIfEmpty()
                                           where withoutPayMethod == 0 || commission == null || commission.PaymentMethod != (int)withoutPayMethod
                                           select sp.ServiceId).FirstOrDefaultAsync();

            // FirstOrDefaultAsync yields 0 when no row matches, so 0 means no fallback is
            // configured.
            if (fallbackServiceId == 0)
            {
                return null;
            }

            var service = await GetByIdAsync(fallbackServiceId, token);

            if (service != null)
            {
                // When GetByIdAsync finds nothing, null is returned without the flag.
                service.IsDefaultFallback = true;
            }

            return service;
        }

        /// <summary>
        /// A service is returned when a parameter named in paramNames has a value other than "0"
        /// (null counts), and when payMethodId is nonzero and no commission uses another method
        /// (the model has no entry pages on services to match the button ids). Example: payMethodId 2 with
        /// commissions using methods 2 and 3 is rejected by the method-3 row; a null paramNames
        /// matches nothing.
        /// </summary>
        public async Task<IEnumerable<Service>> GetServicesWithParamAndPayMethodAsync(List<string> paramNames,bool includePayoutService, int payMethodId = 0, List<string> selectButtonIdIfServiceEntryPageIsNot = null, CancellationToken token = default)
        {
            await using var context = await KioskDbContextFactory.CreateDbContextAsync(token);
            // Activated selects active services; IsPayoutService is checked only when
            // includePayoutService is true.
            return (await (from Service service in context.Services where service.Activated && (!includePayoutService || service.IsPayoutService == true) select new
            {
                Service = service,
                Params = context.ServiceParams.Where(spv => service.Id == spv.ServiceId).ToList()
            }).ToArrayAsync(token)).Select(s =>
            {
                // Attaches the projected parameters so the in-memory filters can read them.
                s.Service.ServiceParams = s.Params;
                return s.Service;
            }).Where((Service s) => (from ServiceParam p in (s?.ServiceParams ?? new List<ServiceParam>())
                                     where (p.StringValue == null || !p.StringValue.Equals("0", StringComparison.OrdinalIgnoreCase)) && (paramNames?.Contains(p?.Name) ?? false)
                                     select p).Any() && (payMethodId == 0 || (from Commission c in context.Commissions
                                                                               where c.ServiceId == s.Id && c.PaymentMethod != payMethodId
                                                                               select c).Count() == 0));
        }
    }
}
