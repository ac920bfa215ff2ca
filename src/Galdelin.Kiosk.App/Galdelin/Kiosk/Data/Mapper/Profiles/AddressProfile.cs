/*
 * Maps a business address to its stored record, setting Id explicitly and leaving the other
 * members to AutoMapper's same-name matching.
 */
using AutoMapper;
using Garvifen.BusinessObjects;

namespace Galdelin.Kiosk.Data.Mapper.Profiles
{
    public class AddressProfile : Profile
    {
        public AddressProfile()
        {
            CreateMap<Address, Model.Address>()
                .ForMember(dest => dest.Id, opt => opt.MapFrom(x => x.Id));
        }
    }
}
