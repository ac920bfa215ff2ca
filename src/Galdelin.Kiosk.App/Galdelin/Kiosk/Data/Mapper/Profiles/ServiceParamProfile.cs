/*
 * Defines two AutoMapper maps that can be chained: ServiceParams becomes ServiceParam with renamed
 * members, and that ServiceParam can then become a ClienveldeNixParam.
 */
using AutoMapper;
using Galdelin.Kiosk.Data.Model.Services;

using Garvifen.BusinessObjects.Service;

namespace Galdelin.Kiosk.Data.Mapper.Profiles
{
    public class ServiceParamProfile : Profile
    {
        public ServiceParamProfile()
        {
            CreateMap<ServiceParams, ServiceParam>()
                .ForMember(dest => dest.Id, opt => opt.MapFrom(x => x.PageParamId))
                .ForMember(dest => dest.ParentId, opt => opt.MapFrom(x => x.ParentPageParamId))
                .ForMember(dest => dest.Name, opt => opt.MapFrom(x => x.PageParamName))
                .ForMember(dest => dest.TypeId, opt => opt.MapFrom(x => x.PageParamType))
                .ForMember(dest => dest.SubItem, opt => opt.MapFrom(x => x.ParamSubitem))
                .ForMember(dest => dest.StringValue, opt => opt.MapFrom(x => x.VarcharValue))
                .ForMember(dest => dest.ServiceId, opt => opt.Ignore())
                .ForMember(dest => dest.Service, opt => opt.Ignore());

            // No member rules, so AutoMapper matches members by name and leaves any unmatched
            // ClienveldeNixParam member unset.
            CreateMap<ServiceParam, Galdelin.Kiosk.Common.Interfaces.Data.ClienveldeNixParam>();
        }
    }
}
