/*
 * Turns a locally stored kiosk configuration setting into the server's connection-settings object,
 * copying its name, value, change date and user.
 */
using AutoMapper;
using Garvifen.BusinessObjects;
using Galdelin.Kiosk.Data.Model.Kiosks;

namespace Galdelin.Kiosk.Data.Mapper.Profiles;

public class ConnectionSettingsConfigProfile : Profile
{
    public ConnectionSettingsConfigProfile()
    {
        // Only Id is renamed, to KioskConfigId; the same-named members are listed anyway. SentDate
        // is ignored, so it is never filled from the setting.
        CreateMap<KioskConfigSetting, ConnectionSettingsConfig>()
            .ForMember(dest => dest.KioskConfigId, opt => opt.MapFrom(x => x.Id))
            .ForMember(dest => dest.SettingName, opt => opt.MapFrom(x => x.SettingName))
            .ForMember(dest => dest.SettingValue, opt => opt.MapFrom(x => x.SettingValue))
            .ForMember(dest => dest.ChangeDate, opt => opt.MapFrom(x => x.ChangeDate))
            .ForMember(dest => dest.UserId, opt => opt.MapFrom(x => x.UserId))
            .ForMember(dest => dest.SentDate, opt => opt.Ignore());
    }
}
