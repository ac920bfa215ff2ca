/*
 * Maps a client service paired with the position of a search match into a search result DTO for
 * display.
 */
using AutoMapper;
using Galdelin.Kiosk.App.Models;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Common.Interfaces.Search;

namespace Galdelin.Kiosk.App.Mapper
{
    public class SearchProfile:Profile
    {
        public SearchProfile() 
        {
            // StartIndex and Length come from the position and SearchText from the service's
            // search keys. Service is mapped from the service itself.
            CreateMap<(IClientService, SearchPosition), SearchItemDto>()
                .ForMember(o => o.StartIndex, exp => exp.MapFrom(o => o.Item2.StartIndex))
                .ForMember(o => o.SearchText, exp => exp.MapFrom(o => o.Item1.SearchKeys))
                .ForMember(o => o.Length, exp => exp.MapFrom(o => o.Item2.Length))
                .ForMember(o => o.Service, exp => exp.MapFrom(o => o.Item1));
        }
    }
}
