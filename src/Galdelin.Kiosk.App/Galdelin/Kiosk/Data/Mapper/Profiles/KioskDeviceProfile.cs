/*
 * Defines a one-way AutoMapper map from the model KioskDevice to the business KioskDevices,
 * renaming the identity, type, model, serial, description and install-time members.
 */
using AutoMapper;
using Garvifen.BusinessObjects.Kiosk;
using Galdelin.Kiosk.Data.Model.Kiosks;

namespace Galdelin.Kiosk.Data.Mapper.Profiles
{
    public class KioskDeviceProfile : Profile
    {
        public KioskDeviceProfile()
        {
            // Without ReverseMap only this direction is configured. TimeOccured is the source of
            // TimeInstalled. LastInteractionTime, TimeRemoved and ExtraParams have the same name
            // on both sides, so their entries give the same result as name matching.
            CreateMap<KioskDevice, KioskDevices>()
                .ForMember(dest => dest.KioskDeviceID,
                    opt => opt.MapFrom(x => x.Id))
                .ForMember(dest => dest.DeviceTypeID,
                    opt => opt.MapFrom(x => x.Type))
                .ForMember(dest => dest.TimeInstalled,
                    opt => opt.MapFrom(x => x.TimeOccured))
                .ForMember(dest => dest.DeviceModel,
                    opt => opt.MapFrom(x => x.Model))
                .ForMember(dest => dest.DeviceSerial,
                    opt => opt.MapFrom(x => x.Serial))
                .ForMember(dest => dest.DeviceDescription,
                    opt => opt.MapFrom(x => x.Description))
                .ForMember(dest => dest.LastInteractionTime,
                    opt => opt.MapFrom(x => x.LastInteractionTime))
                .ForMember(dest => dest.TimeRemoved,
                    opt => opt.MapFrom(x => x.TimeRemoved))
                .ForMember(dest => dest.ExtraParams,
                    opt => opt.MapFrom(x => x.ExtraParams));
        }
    }
}
