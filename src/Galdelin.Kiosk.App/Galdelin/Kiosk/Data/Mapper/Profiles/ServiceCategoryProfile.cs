/*
 * Maps a business ServiceCategory onto the storage ServiceCategory, in one direction only, so
 * business categories can be turned into storage entities.
 */
using AutoMapper;
using Galdelin.Kiosk.Data.Model.Services;
using Garvifen.BusinessObjects.Service;

namespace Galdelin.Kiosk.Data.Mapper.Profiles
{
    public class ServiceCategoryProfile : Profile
    {
        public ServiceCategoryProfile()
        {
            // ServiceCategoryId supplies the key Id, and the count is read from FMPaymentsCount,
            // which is written with different capitals on each side.
            CreateMap<Garvifen.BusinessObjects.Service.ServiceCategory, Model.Services.ServiceCategory>()
                .ForMember(dest => dest.Id, opt => opt.MapFrom(x => x.ServiceCategoryId))
                .ForMember(dest => dest.ServiceCategoryName, opt => opt.MapFrom(x => x.ServiceCategoryName))
                .ForMember(dest => dest.CommonServiceCategoryId, opt => opt.MapFrom(x => x.CommonServiceCategoryId))
                .ForMember(dest => dest.FmPaymentsCount, opt => opt.MapFrom(x => x.FMPaymentsCount));
        }
    }
}
