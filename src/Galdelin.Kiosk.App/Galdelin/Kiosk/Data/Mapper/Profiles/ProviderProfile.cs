/*
 * Maps a business Provider onto the storage Provider, in one direction only, renaming three
 * members on the way.
 */
using AutoMapper;
using Galdelin.Kiosk.Data.Model.Services;
using Garvifen.BusinessObjects;

namespace Galdelin.Kiosk.Data.Mapper.Profiles
{
    public class ProviderProfile : Profile
    {
        public ProviderProfile()
        {
            // Destination members not named below fall to AutoMapper's same-name matching, and
            // validating the configuration would report any it cannot fill.
            CreateMap<Garvifen.BusinessObjects.Provider, Model.Services.Provider>()
                .ForMember(dest => dest.Id, opt => opt.MapFrom(x => x.ProviderID))
                .ForMember(dest => dest.Name, opt => opt.MapFrom(x => x.ProviderName))
                .ForMember(dest => dest.IsActive, opt => opt.MapFrom(x => x.Activated));
        }
    }
}
