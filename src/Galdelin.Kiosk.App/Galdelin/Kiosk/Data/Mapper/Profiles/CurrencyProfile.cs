/*
 * Defines a two-way AutoMapper map between the business Currency and the payment model Currency.
 */
using AutoMapper;
using Garvifen;
using Garvifen.BusinessObjects;

namespace Galdelin.Kiosk.Data.Mapper.Profiles
{
    public class CurrencyProfile : Profile
    {
        public CurrencyProfile()
        {
            // ReverseMap at the end inverts these simple member paths, so mapping back fills
            // CurrencyID, CurrencyName and CurrencyShortName.
            CreateMap<Currency, Model.Payments.Currency>()
                .ForMember(dest => dest.Id,
                    opt => opt.MapFrom(x => x.CurrencyID))
                .ForMember(dest => dest.Name,
                    opt => opt.MapFrom(x => x.CurrencyName))
                .ForMember(dest => dest.ShortName,
                    opt => opt.MapFrom(x => x.CurrencyShortName))
                .ReverseMap();
        }
    }
}
