/*
 * Maps the kiosk model EventLog one way to the business EventLog, renaming three members.
 */
using AutoMapper;
using Garvifen.BusinessObjects.Event;

namespace Galdelin.Kiosk.Data.Mapper.Profiles
{
    public class EventLogProfile : Profile
    {
        public EventLogProfile()
        {
            // No ReverseMap is declared, so mapping a business EventLog back has no configuration.
            CreateMap<Model.Kiosks.EventLog, EventLog>()
                .ForMember(dest => dest.EventLogID,
                    opt => opt.MapFrom(x => x.Id))
                .ForMember(dest => dest.EventID,
                    opt => opt.MapFrom(x => x.Type))
                .ForMember(dest => dest.EventSourceID,
                    opt => opt.MapFrom(x => x.Source));
        }

    }
}
