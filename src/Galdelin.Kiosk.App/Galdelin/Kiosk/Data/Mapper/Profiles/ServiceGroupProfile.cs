/*
 * Registers one AutoMapper map from ServicesGroup to ServiceGroup that carries the group id and
 * name over under new member names.
 */
using AutoMapper;
using Galdelin.Kiosk.Data.Model.Services;

using Garvifen.BusinessObjects.Service;

namespace Galdelin.Kiosk.Data.Mapper.Profiles
{
    public class ServiceGroupProfile : Profile
    {
        public ServiceGroupProfile()
        {
            CreateMap<ServicesGroup, ServiceGroup>()
                .ForMember(dest => dest.Services, opt => opt.Ignore())
                .ForMember(dest => dest.Id, opt => opt.MapFrom(x => x.GroupID))
                .ForMember(dest => dest.Name, opt => opt.MapFrom(x => x.GroupName))
                .ForMember(dest => dest.GroupDescr, opt => opt.MapFrom(x => x.GroupDescription));
        }
    }
}
