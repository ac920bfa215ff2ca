/*
 * Defines the two-way AutoMapper map between the kiosk's service statistic record and the
 * back-office statistic object, so that per-service counters, send flags and collection dates
 * carry over unchanged.
 */
using AutoMapper;
using Galdelin.Kiosk.Data.Model.Statistic;

namespace Galdelin.Kiosk.Data.Mapper.Profiles
{
    public class ServiceStatisticsProfile : Profile
    {
        public ServiceStatisticsProfile()
        {
            // Most members copy one-to-one. Only three change name or form: Id becomes
            // ServiceStatisticId, ServGroupId becomes ServiceGroupId, and the statistic type is
            // cast to int. ReverseMap builds the back-office-to-kiosk map from this same
            // configuration.
            CreateMap<ServiceStatistic, Garvifen.BusinessObjects.Statistic.ServiceStatistic>()
                .ForMember(dest => dest.ServiceStatisticId, opt => opt.MapFrom(x => x.Id))
                .ForMember(dest => dest.ServiceStatisticType, opt => opt.MapFrom(x => (int)x.StatisticType))
                .ForMember(dest => dest.ServiceId, opt => opt.MapFrom(x => x.ServiceId))
                .ForMember(dest => dest.ButtonId, opt => opt.MapFrom(x => x.ButtonId))
                .ForMember(dest => dest.ServiceGroupId, opt => opt.MapFrom(x => x.ServGroupId))
                .ForMember(dest => dest.IsMultiContext, opt => opt.MapFrom(x => x.IsMultiContext))
                .ForMember(dest => dest.NumberOfTransitions, opt => opt.MapFrom(x => x.NumberOfTransitions))
                .ForMember(dest => dest.NumberOfTransactions, opt => opt.MapFrom(x => x.NumberOfTransactions))
                .ForMember(dest => dest.LastSendDate, opt => opt.MapFrom(x => x.LastSendDate))
                .ForMember(dest => dest.StartOfStatisticCollection, opt => opt.MapFrom(x => x.StartOfStatisticCollection))
                .ForMember(dest => dest.NeedToSend, opt => opt.MapFrom(x => x.NeedToSend))
                .ReverseMap();
        }
    }
}
