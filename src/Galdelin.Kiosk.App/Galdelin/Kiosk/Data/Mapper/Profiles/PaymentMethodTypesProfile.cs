/*
 * Maps payment method types from the update response contract to the stored model and, via
 * ReverseMap, back again.
 */
using AutoMapper;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Update;

namespace Galdelin.Kiosk.Data.Mapper.Profiles
{
    public class PaymentMethodTypesProfile : Profile
    {
        public PaymentMethodTypesProfile()
        {
            // Ids are copied unchanged in both directions; remaining members follow AutoMapper's
            // name matching. PaymentMethod, the column the card-BIN search joins on, is the method id.
            CreateMap<PaymentMethodType, Model.Payments.PaymentMethodType>()
                .ForMember(o => o.PayMethodTypeId, opt => opt.MapFrom(x => x.PayMethodTypeId))
                .ForMember(o => o.PayMethodId, opt => opt.MapFrom(x => x.PayMethodId))
                .ForMember(o => o.IsPaymentMethodVerified, opt => opt.MapFrom(x => x.IsPaymentMethodVerified))
                .ForMember(o => o.PaymentMethod, opt => opt.MapFrom(x => x.PayMethodId))
                .ReverseMap();
        }
    }
}
