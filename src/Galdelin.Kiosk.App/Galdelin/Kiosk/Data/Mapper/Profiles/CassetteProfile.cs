/*
 * Declares how a kiosk cassette becomes a server cassette: its identity, install and removal
 * times, who removed it, its bill lists and a computed total.
 */
using System;
using System.Linq;
using AutoMapper;
using Galdelin.Kiosk.Data.Model.Payments;
using Garvifen.BusinessObjects;

namespace Galdelin.Kiosk.Data.Mapper.Profiles;

public class CassetteProfile : Profile
{
    public CassetteProfile()
    {
        // Amount is not copied but derived by adding each Denomination in Bills times its
        // BillsCount, which a per-denomination summary sets and a plain bill row leaves 0 (one
        // note), so rows of 100, 100 and 500, or 100 x2 and 500 x1, give 700; payout bills never
        // count toward it. PayoutBillsSum adds the payout bills the same way.
        CreateMap<Galdelin.Kiosk.Data.Model.Payments.Cassette, Garvifen.BusinessObjects.Cassette>()
            .ForMember(dest => dest.BillsInfos, opt => opt.MapFrom(x => x.Bills))
            .ForMember(dest => dest.PayoutBillsInfos, opt => opt.MapFrom(x => x.PayoutBills))
            .ForMember(dest => dest.CassetteID, opt => opt.MapFrom(x => x.Id))
            .ForMember(dest => dest.TimeInstalled, opt => opt.MapFrom(x => x.OpenDate))
            .ForMember(dest => dest.TimeRemoved, opt => opt.MapFrom(x => x.CloseDate))
            .ForMember(dest => dest.RemovedBy, opt => opt.MapFrom(x => x.ClosedById))
            .ForMember(dest => dest.Amount, opt =>
                opt.MapFrom(x => x.Bills.Sum(b => b.Denomination * Math.Max(b.BillsCount, 1))))
            .ForMember(dest => dest.PayoutBillsSum, opt =>
                opt.MapFrom(x => x.PayoutBills.Sum(b => b.Denomination * Math.Max(b.BillsCount, 1))));

        // The cassette's bill moves travel with it, under the server's names.
        CreateMap<Galdelin.Kiosk.Data.Model.Payouts.PayoutBillsMoveHistory, Garvifen.BusinessObjects.Payouts.BillMoveHistory>()
            .ForMember(dest => dest.PayoutBillsMoveHistoryId, opt => opt.MapFrom(x => x.Id));
    }
}
