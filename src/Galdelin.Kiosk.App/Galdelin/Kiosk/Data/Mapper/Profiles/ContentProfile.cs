/*
 * Maps a server multimedia record to local content, building its path and carrying over its MD5
 * hash.
 */
using AutoMapper;
using Garvifen.BusinessObjects.Media;
using Galdelin.Kiosk.Data.Model.Services;

namespace Galdelin.Kiosk.Data.Mapper.Profiles;

public class ContentProfile : Profile
{
    public ContentProfile() {
        // Path always joins with a forward slash: catalog "ads" and name "a.mp4" give "ads/a.mp4".
        CreateMap<Multimedia, Content>()
        .ForMember(dest => dest.Id,
        opt => opt.MapFrom(x => x.MultimediaId))
        .ForMember(dest => dest.Path,
        opt => opt.MapFrom(x => x.MultimediaCatalog + "/" + x.MultimediaName))
        .ForMember(dest => dest.Hash,
        opt => opt.MapFrom(x => x.MultimediaMd5));
    }
}
