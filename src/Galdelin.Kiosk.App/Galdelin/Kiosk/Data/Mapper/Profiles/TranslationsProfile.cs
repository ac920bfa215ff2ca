/*
 * Builds Translation objects from ServicePageLangParam records in one direction only, since no
 * reverse map is declared.
 */
using AutoMapper;
using Galdelin.Kiosk.Data.Model.Services;
using Garvifen.BusinessObjects.Service;

namespace Galdelin.Kiosk.Data.Mapper.Profiles
{
    public class TranslationsProfile : Profile
    {
        public TranslationsProfile()
        {
            // Id, Language and Service are ignored, so they keep whatever value the destination
            // already holds. Only the three identifiers are filled, from LangID, LangDictID and
            // LangServID.
            CreateMap<ServicePageLangParam, Translation>()
                .ForMember(dest => dest.Id, opt => opt.Ignore())
                .ForMember(dest => dest.Language, opt => opt.Ignore())
                .ForMember(dest => dest.Service, opt => opt.Ignore())
                .ForMember(dest => dest.LanguageId, opt => opt.MapFrom(x => x.LangID))
                .ForMember(dest => dest.TranslationId, opt => opt.MapFrom(x => x.LangDictID))
                .ForMember(dest => dest.ServiceId, opt => opt.MapFrom(x => x.LangServID))
                ;
        }
    }
}
