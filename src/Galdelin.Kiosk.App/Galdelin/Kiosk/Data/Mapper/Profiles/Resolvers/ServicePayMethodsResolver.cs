/*
 * Gathers the payment method ids from a service's commission settings into a set, giving the
 * methods the client service accepts.
 */
using AutoMapper;
using Galdelin.Kiosk.Data.Model.Services;
using Galdelin.Kiosk.Processing.ClientServices;

namespace Galdelin.Kiosk.Data.Mapper.Profiles.Resolvers;

public class ServicePayMethodsResolver : IValueResolver<Service, ClientService, HashSet<int>>
{
    public HashSet<int> Resolve(Service source, ClientService destination, HashSet<int> destMember, ResolutionContext context)
    {
        // A service with no commission list maps to an empty set, not null.
        if (source.Commissions == null)
            return [];

        var res = new HashSet<int>();
        foreach (var idx in source.Commissions.Select(x => x.PaymentMethod))
        {
            // Duplicates collapse, so commissions with methods 1, 1 and 3 give {1, 3}.
            res.Add(idx);
        }

        return res;
    }
}
