/*
 * Maps kiosk statistic records to the shared statistics object and back, so usage figures can move
 * in either direction between storage and the business layer.
 */
using AutoMapper;
using Galdelin.Kiosk.Data.Model.Statistic;

namespace Galdelin.Kiosk.Data.Mapper.Profiles
{
    public class KioskStatisticsProfile : Profile
    {
        public KioskStatisticsProfile()
        {
            // Members are paired explicitly where names differ only in Id versus ID casing;
            // ReverseMap derives the business-object-to-record map from the same pairs.
            CreateMap<KioskStatistic, Garvifen.BusinessObjects.KioskStatistics>()
                .ForMember(dest => dest.KioskStatisticID, opt => opt.MapFrom(x => x.KioskStatisticId))
                .ForMember(dest => dest.StatisticTypeID, opt => opt.MapFrom(x => x.StatisticTypeId))
                .ForMember(dest => dest.AccountingDate, opt => opt.MapFrom(x => x.AccountingDate))
                .ForMember(dest => dest.StatisticObjectID, opt => opt.MapFrom(x => x.StatisticObjectId))
                .ForMember(dest => dest.StatisticValue, opt => opt.MapFrom(x => x.StatisticValue))
                .ForMember(dest => dest.StatisticCount, opt => opt.MapFrom(x => x.StatisticCount))
                .ForMember(dest => dest.NeedToSend, opt => opt.MapFrom(x => x.NeedToSend))
                .ForMember(dest => dest.LastSendDate, opt => opt.MapFrom(x => x.LastSendDate))
                .ReverseMap();
        }
    }
}
