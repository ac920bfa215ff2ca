/*
 * Maps stored kiosk traffic records one way to the shared business object, renaming Id to
 * KioskTrafficID.
 */
using AutoMapper;
using Galdelin.Kiosk.Data.Model.Kiosks;
using System;

namespace Galdelin.Kiosk.Data.Mapper.Profiles
{
    public class KioskTrafficProfile : Profile
    {
        public KioskTrafficProfile()
        {
            // Value is clamped before the int cast so large counts saturate: 3,000,000,000 becomes
            // 2,147,483,647.
            CreateMap<KioskTraffic, Garvifen.BusinessObjects.Kiosk.KioskTraffic>()
                .ForMember(o => o.KioskTrafficID, opt => opt.MapFrom(x => x.Id))
                .ForMember(o => o.Period, opt => opt.MapFrom(x => x.Period))
                .ForMember(o => o.Value, opt => opt.MapFrom(x => (int)Math.Clamp(x.Value, int.MinValue, int.MaxValue)));
        }
    }
}
