/*
 * Maps one stored advertising playlist item to a business Playlist object, in that direction only.
 */
using AutoMapper;
using Galdelin.Kiosk.Data.Model.Ad;
using Garvifen.BusinessObjects.PlayList;

namespace Galdelin.Kiosk.Data.Mapper.Profiles
{
    public class PlayListItemProfile : Profile
    {
        public PlayListItemProfile()
        {
            // PlayListId supplies the destination Id; the other three members copy across under
            // the same names.
            CreateMap<PlayListItem, Playlist>()
                .ForMember(dest => dest.Id, opt => opt.MapFrom(x => x.PlayListId))
                .ForMember(dest => dest.FileName, opt => opt.MapFrom(x => x.FileName))
                .ForMember(dest => dest.ImageDisplayDuration, opt => opt.MapFrom(x => x.ImageDisplayDuration))
                .ForMember(dest => dest.SortOrder, opt => opt.MapFrom(x => x.SortOrder));
        }
    }
}
