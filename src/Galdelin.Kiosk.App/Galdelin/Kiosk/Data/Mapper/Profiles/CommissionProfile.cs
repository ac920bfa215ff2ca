/*
 * Converts a server commission into the kiosk's local commission, renaming the identifier, rate,
 * fixed sum, minimum and maximum to the local member names.
 */
using AutoMapper;
using Garvifen.BusinessObjects;
using Galdelin.Kiosk.Data.Model.Services;

namespace Galdelin.Kiosk.Data.Mapper.Profiles;

public class CommissionProfile : Profile
{
    public CommissionProfile()
    {
        // Service is ignored, so the mapped commission gets no service link from the server object
        // and keeps whatever the destination already holds there.
        CreateMap<Garvifen.BusinessObjects.Commission, Galdelin.Kiosk.Data.Model.Services.Commission>().ForMember(dest => dest.ServerCommId,
        opt => opt.MapFrom(x => x.CommissionID)).ForMember(dest => dest.Service, opt => opt.Ignore()).
        ForMember(dest => dest.Rate, opt => opt.MapFrom(x => x.CommissionRate)).
        ForMember(dest => dest.Sum, opt => opt.MapFrom(x => x.CommissionSum)).
        ForMember(dest => dest.Min, opt => opt.MapFrom(x => x.CommissionMin)).
        ForMember(dest => dest.Max, opt => opt.MapFrom(x => x.CommissionMax));
    }
}
