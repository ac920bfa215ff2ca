/*
 * Copies back-office user accounts into the kiosk's User model, so the kiosk can use the
 * back-office authorization system.
 */
using AutoMapper;

namespace Galdelin.Kiosk.Data.Mapper.Profiles
{
    public class UserProfile
        : Profile
    {
        /// <summary>
        /// This is one-way only, because no reverse map exists. Each member is renamed from its
        /// User-prefixed source, and Password is taken exactly as the source object holds it.
        /// </summary>
        public UserProfile()
        {
            //Для использования системы авторизации Garvifen
            CreateMap<Garvifen.BusinessObjects.User.User, Model.User>()
               .ForMember(dest => dest.Id, opt => opt.MapFrom(x => x.UserID))
               .ForMember(dest => dest.Name, opt => opt.MapFrom(x => x.UserName))
               .ForMember(dest => dest.Login, opt => opt.MapFrom(x => x.UserLogin))
               .ForMember(dest => dest.Password, opt => opt.MapFrom(x => x.UserPassword))
               .ForMember(dest => dest.Mail, opt => opt.MapFrom(x => x.UserMail))
               .ForMember(dest => dest.UserGroupProfileId, opt => opt.MapFrom(x => x.UserGroupProfileId))
               .ForMember(dest => dest.NeedToSendEncashmentCheckToEmail, opt => opt.MapFrom(x => x.NeedToSendEncashmentCheckToEmail))
               .ForMember(dest => dest.UserRoleId, opt => opt.MapFrom(x => x.UserRoleId))
               ;
        }
    }
}
