/*
 * Maps stored bill and currency records to business objects, and the currency map is reused when a
 * bill's Currency member is mapped.
 */
using AutoMapper;
using Models = Galdelin.Kiosk.Data.Model.Payments;

namespace Galdelin.Kiosk.Data.Mapper.Profiles
{
    using BusinessObjects = Garvifen.BusinessObjects;

    public class BillProfile : Profile
    {
        public BillProfile()
        {
            // The business side gives the currency fields prefixed names, so each one is mapped
            // explicitly.
            CreateMap<Models.Currency, BusinessObjects.Currency>()
                .ForMember(dest => dest.CurrencyID, opt => opt.MapFrom(x => x.Id))
                .ForMember(dest => dest.CurrencyName, opt => opt.MapFrom(x => x.Name))
                .ForMember(dest => dest.CurrencyShortName, opt => opt.MapFrom(x => x.ShortName));

            // The stored Type becomes BillTypeId, and a null IsInPayout maps to false, so an
            // unknown payout state reads as not in payout.
            CreateMap<Models.Bill, BusinessObjects.BillsInfo>()
                .ForMember(dest => dest.BillsCount, opt => opt.MapFrom(x => x.BillsCount))
                .ForMember(dest => dest.Denomination, opt => opt.MapFrom(x => x.Denomination))
                .ForMember(dest => dest.IsInPayout, opt => opt.MapFrom(x => x.IsInPayout.GetValueOrDefault(false)))
                .ForMember(dest => dest.Currency, opt => opt.MapFrom(x => x.Currency))
                .ForMember(dest => dest.UnsuccessfulTries, opt => opt.MapFrom(x => x.UnsuccessfulTries))
                .ForMember(dest => dest.Fake, opt => opt.MapFrom(x => x.Fake))
                .ForMember(dest => dest.BillTypeId, opt => opt.MapFrom(x => x.Type));
        }
    }
}
