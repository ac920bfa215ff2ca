/*
 * Registers two AutoMapper maps, back-office ButtonInfo to stored Button and Button to on-screen
 * ClientServiceButton. Services travel through ServicesXButtons join rows: built from ids, then
 * read back.
 */
using System.Linq;
using AutoMapper;
using Galdelin.Kiosk.Data.Model.Services;
using Galdelin.Kiosk.Processing.ClientServices;
using Garvifen.BusinessObjects.Media;
using Garvifen.Common.BusinessObjects;

namespace Galdelin.Kiosk.Data.Mapper.Profiles
{
	public class ButtonProfile : Profile
	{
		public ButtonProfile()
		{
			CreateMap<ButtonInfo, Button>()
				.ForMember(dest => dest.Services, opt => opt.Ignore())
				.ForMember(dest => dest.ParentButton, opt => opt.Ignore())
				.ForMember(dest => dest.Id, opt => opt.MapFrom(x => x.ID))
				.ForMember(dest => dest.NameLanguageId, opt => opt.MapFrom(x => x.Language != null ? (int)((ServiceLanguageDictionaryParam)x.Language).LanguageId : (int?) null))
				.ForMember(dest => dest.NameTranslations, opt => opt.MapFrom(x => NameTranslationsFactory.Create(x.Language)))
				.ForMember(dest => dest.ServiceGroupId, opt => opt.MapFrom(x => x.GroupId))
				.ForMember(dest => dest.ShowWithoutChildren, opt => opt.MapFrom(x => x.ShowWithoutChilds))
				.ForMember(dest => dest.ImageId, opt => opt.MapFrom(x => x.UniversalImage.MultimediaId))
				.ForMember(dest => dest.Image, opt => opt.MapFrom(x => x.UniversalImage))
				// The other four images come by name (UnivarsalImage is the server's UniversalImage);
				// their ids are kept too (null without the image), since the repository stores the
				// button without its images.
				.ForMember(dest => dest.UnivarsalImage, opt => opt.MapFrom(x => x.UniversalImage))
				.ForMember(dest => dest.UnivarsalImageId, opt => opt.MapFrom(x => x.UniversalImage == null ? (int?)null : (int)x.UniversalImage.MultimediaId))
				.ForMember(dest => dest.NormalImageId, opt => opt.MapFrom(x => x.NormalImage == null ? (int?)null : (int)x.NormalImage.MultimediaId))
				.ForMember(dest => dest.HotImageId, opt => opt.MapFrom(x => x.HotImage == null ? (int?)null : (int)x.HotImage.MultimediaId))
				.ForMember(dest => dest.TopButtonImageId, opt => opt.MapFrom(x => x.TopButtonImage == null ? (int?)null : (int)x.TopButtonImage.MultimediaId))
				.ForMember(dest => dest.ServicesXButtons,
				opt => opt.MapFrom(x => x.ServiceIds.Select(i => new ServicesXButtons() { ButtonId = x.ID, ServiceId = i}).ToList()));

            CreateMap<Button, ClientServiceButton>()
			    .ForMember(o=>o.ImageUrl, m=>m.MapFrom(o=>o.Image.Path))
                .ForMember(o => o.TopImageUrl, m => m.MapFrom(o => o.TopButtonImage.Path))
                .ForMember(dest => dest.ChildItems, opt => opt.Ignore())
                .ForMember(o => o.Services, m => m.MapFrom(o => o.ServicesXButtons.Select(x=>x.Service)));
		}
	}
}
