/*
 * Converts stored payment parameters to the shared form and fills stored parameters from shared
 * variables.
 */
using AutoMapper;
using Galdelin.Kiosk.Data.Model.Payments;

namespace Galdelin.Kiosk.Data.Mapper.Profiles
{
    public class PaymentParamProfile : Profile
    {
        public PaymentParamProfile()
        {
            // PaymentId becomes PayId; other members map by matching names.
            CreateMap<Galdelin.Kiosk.Data.Model.Payments.PaymentParam, Garvifen.BusinessObjects.Payments.PaymentParam>()
                .ForMember(dest => dest.PayId, opt => opt.MapFrom(x => x.PaymentId));

            // Key, owning payment id and navigation are ignored, so on a new object they keep
            // their defaults.
            CreateMap<Garvifen.BusinessObjects.Variable, Galdelin.Kiosk.Data.Model.Payments.PaymentParam>()
                .ForMember(dest => dest.Id, opt => opt.Ignore())
                .ForMember(dest => dest.PaymentId, opt => opt.Ignore())
                .ForMember(dest => dest.Payment, opt => opt.Ignore());
        }
    }
}
