/*
 * Decides, while a Service is mapped to a ClientService, whether the "no commission" label
 * applies, checking a per-service setting through the injected dictionary.
 */
using System.Linq;
using AutoMapper;
using Galdelin.Kiosk.Data.Model.Services;
using Galdelin.Kiosk.Processing.ClientServices;
using Interfaces;


namespace Galdelin.Kiosk.Data.Mapper.Profiles.Resolvers
{
    public class IsFreeCommissionResolver : IValueResolver<Service, ClientService, bool>
    {
        protected readonly IServiceDictionary _serviceDictionary;


        public IsFreeCommissionResolver(IServiceDictionary serviceDictionary)
        {
            _serviceDictionary = serviceDictionary;
        }


        /// <summary>
        /// There are three outcomes. If Commissions is null, the result is false. If the setting
        /// DisableFreeCommissionLabel is true, the result is also false. Otherwise the result is
        /// true only when every commission has no Rate, or a zero Rate, and no Sum, or a zero Sum.
        /// </summary>
        public bool Resolve(Service source, ClientService destination, bool destMember, ResolutionContext context)
        {

            var commissions = source.Commissions;

            if (commissions == null)
            {
                return false;
            }

            // When the setting is absent for this service, false is the default, so the label
            // stays enabled.
            var hideIfNoCommission = (bool)_serviceDictionary.GetValue(source.Id, string.Empty, "DisableFreeCommissionLabel", false, typeof(bool));

            if (hideIfNoCommission)
            {
                return false;
            }

            // Some examples: Rate 0 with Sum null counts as free, while Rate 1.5 does not. An
            // empty commission list makes All return true.
            return commissions.All(c => (!c.Rate.HasValue || (c.Rate.HasValue && c.Rate.Value == 0))
                                        && (!c.Sum.HasValue || (c.Sum.HasValue && c.Sum.Value == 0)));
        }
    }
}
