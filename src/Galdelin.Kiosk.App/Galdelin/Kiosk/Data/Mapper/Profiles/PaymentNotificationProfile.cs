/*
 * Maps payment notifications between the shared payments object and the stored model in both
 * directions.
 */
using AutoMapper;
using Galdelin.Kiosk.Data.Enums;
using Garvifen.BusinessObjects.Payments;

namespace Galdelin.Kiosk.Data.Mapper.Profiles
{
    public class PaymentNotificationProfile : Profile
    {
        public PaymentNotificationProfile()
        {
            // ContentType is stored as its integer value, and BathchId on the source feeds BatchId
            // on the model; ReverseMap uses these pairs for the way back.
            CreateMap<PaymentNotification, Model.Payments.PaymentNotification>()
                .ForMember(o => o.PayId, opt => opt.MapFrom(x => x.PayId))
                .ForMember(o => o.NotifyBy, opt => opt.MapFrom(x => x.NotifyBy))
                .ForMember(o => o.ContentType, opt => opt.MapFrom(x => (int)x.ContentType))
                .ForMember(o => o.Recipient, opt => opt.MapFrom(x => x.Recipient))
                .ForMember(o => o.BatchId, opt => opt.MapFrom(x => x.BathchId))
                .ReverseMap();
        }
    }
}
