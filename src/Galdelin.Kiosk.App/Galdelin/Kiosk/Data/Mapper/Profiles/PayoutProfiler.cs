/*
 * Sets up a one-way AutoMapper map from the storage Payout to the business Payout. AutoMapper
 * builds this map when the profile is loaded into its configuration. No reverse map is declared,
 * so business payouts cannot be mapped back to storage through this profile.
 */
using AutoMapper;
using Galdelin.Kiosk.Data.Mapper;
using Galdelin.Kiosk.Data.Model.Payments;
using Galdelin.Kiosk.Data.Model.Payouts;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Payouts;

namespace Galdelin.Kiosk.Data.Mapper.Profiles
{
    public class PayoutProfiler : Profile
    {
        public PayoutProfiler()
        {
            // Id becomes PayoutId, and the status code is cast to its integer value for
            // StatusCodeId. Cassette, Properties and PayoutBills are passed to AutoMapper, which
            // maps them by its own rules for their types.
            CreateMap<Model.Payouts.Payout, Garvifen.BusinessObjects.Payouts.Payout>()
                .ForMember(dest => dest.PayoutId, opt => opt.MapFrom(x => x.Id))
                .ForMember(dest => dest.ServiceId, opt => opt.MapFrom(x => x.ServiceId))
                .ForMember(dest => dest.StatusCodeId, opt => opt.MapFrom(x => (int)x.PayoutSatusCode))
                .ForMember(dest => dest.PayoutAmount, opt => opt.MapFrom(x => x.PayoutAmount))
                .ForMember(dest => dest.DispensedAmount, opt => opt.MapFrom(x => x.DispensedAmount))
                .ForMember(dest => dest.Properties, opt => opt.MapFrom(x => x.Properties))
                .ForMember(dest => dest.NcpId, opt => opt.MapFrom(x => x.NcpId))
                .ForMember(dest => dest.TimeOpened, opt => opt.MapFrom(x => x.TimeOpened))
                .ForMember(dest => dest.TimeClosed, opt => opt.MapFrom(x => x.TimeClosed))
                .ForMember(dest => dest.TimeSent, opt => opt.MapFrom(x => x.TimeSent))
                .ForMember(dest => dest.Cassette, opt => opt.MapFrom(x => x.Cassette))
                .ForMember(dest => dest.PayoutBills, opt => opt.MapFrom(x => x.PayoutBills));

            // Each paid-out bill goes with its payout, cassette and type id.
            CreateMap<Model.Payments.Bill, PayoutBillInfo>()
                .ForMember(dest => dest.BillId, opt => opt.MapFrom(x => x.Id))
                .ForMember(dest => dest.PayoutID, opt => opt.MapFrom(x => x.PayoutId ?? 0))
                .ForMember(dest => dest.CassId, opt => opt.MapFrom(x => x.CassetteId))
                .ForMember(dest => dest.BillTypeId, opt => opt.MapFrom(x => (int)x.Type));
        }
    }
}
