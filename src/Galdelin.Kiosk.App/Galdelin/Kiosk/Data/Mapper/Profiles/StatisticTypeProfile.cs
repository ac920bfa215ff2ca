/*
 * Maps statistic type definitions between the kiosk model and the back-office objects in both
 * directions, renaming members whose identifier suffixes or wording differ.
 */
using AutoMapper;
using Galdelin.Kiosk.Data.Model.Statistic;
using Garvifen.BusinessObjects.Statistic;
using StatisticTypes = Galdelin.Kiosk.Data.Model.Statistic.StatisticTypes;

namespace Galdelin.Kiosk.Data.Mapper.Profiles
{
    public class StatisticTypeProfile : Profile
    {
        public StatisticTypeProfile()
        {
            // Only names change here, for example StatisticTypeID to Id and GroupPeriodType to
            // GroupingPeriodType. ReverseMap supplies the opposite direction.
            CreateMap<StatisticType, StatisticTypes>()
                .ForMember(dest => dest.Id, opt => opt.MapFrom(x => x.StatisticTypeID))
                .ForMember(dest => dest.StatisticAuthorId, opt => opt.MapFrom(x => x.StatisticAuthorID))
                .ForMember(dest => dest.GroupByObjectId, opt => opt.MapFrom(x => x.GroupByObjectID))
                .ForMember(dest => dest.GroupingPeriodType, opt => opt.MapFrom(x => x.GroupPeriodType))
                .ForMember(dest => dest.SendingFrequency, opt => opt.MapFrom(x => x.SendingFrequency))
                .ReverseMap();
        }
    }
}
