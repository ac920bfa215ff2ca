/*
 * Defines a two-way AutoMapper map between PaymentDetailsDictionaryInfo and the model's
 * DetailsDictionary.
 */
using AutoMapper;
using Garvifen.BusinessObjects;
using Galdelin.Kiosk.Data.Model.Details;

namespace Galdelin.Kiosk.Data.Mapper.Profiles
{
    public class DetailsDictionaryProfile : Profile
    {
        public DetailsDictionaryProfile()
        {
            // All four listed members have the same name on both sides, so these entries give the
            // same result as name matching would. ReverseMap maps the same four members back.
            CreateMap<PaymentDetailsDictionaryInfo, DetailsDictionary>()
                .ForMember(dest => dest.Key,
                    opt => opt.MapFrom(x => x.Key))
                .ForMember(dest => dest.Uid,
                    opt => opt.MapFrom(x => x.Uid))
                .ForMember(dest => dest.Priority,
                    opt => opt.MapFrom(x => x.Priority))
                .ForMember(dest => dest.ShowOnlyOnFullDetails,
                    opt => opt.MapFrom(x => x.ShowOnlyOnFullDetails))
                .ReverseMap();
        }

    }
}
