/*
 * Defines a one-way map from the business KioskLock to the payment model KioskLosk, renaming
 * Value, Id and ServiceId.
 */
using AutoMapper;
using Garvifen.BusinessObjects.Kiosk;
using Galdelin.Kiosk.Data.Model.Payments;
using Galdelin.Kiosk.Data.Mapper.Mapper.Resolvers;

namespace Galdelin.Kiosk.Data.Mapper.Profiles
{
    public class KioskLockProfile : Profile
    {
        public KioskLockProfile()
        {
            // KioskId is not read from one source member; AutoMapper obtains a KioskIdResolver and
            // calls it for each mapped object to compute the value.
            CreateMap<KioskLock, KioskLosk>()
                .ForMember(dest => dest.KioskId,
                    opt => opt.MapFrom<KioskIdResolver>())
                .ForMember(dest => dest.KioskLockValue,
                    opt => opt.MapFrom(x => x.Value))
                .ForMember(dest => dest.KioskLockId,
                    opt => opt.MapFrom(x => x.Id))
                .ForMember(dest => dest.ServId,
                    opt => opt.MapFrom(x => x.ServiceId));
        }
    }
}
