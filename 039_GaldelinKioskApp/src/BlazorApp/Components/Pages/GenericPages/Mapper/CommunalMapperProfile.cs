/*
 * Registers two-way AutoMapper maps between the utility-bill template types and their business
 * objects, so utility info, payer, utility and counter data convert in either direction.
 */
using AutoMapper;
using Galdelin.Kiosk.Common.Communal;
using Garvifen.BusinessObjects.CommunalProperties;
using Garvifen.BusinessObjects.CommunalProperties.DTO;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Mapper;

public class CommunalMapperProfile : Profile
{
    public CommunalMapperProfile()
    {
        CreateMap<CommunalTemplate, CommunalInfo>().ReverseMap();
        CreateMap<PayerInfoTemplate, PayerInfo>().ReverseMap();
        CreateMap<CommunalUtilityTemplate, CommunalUtility>().ReverseMap();
        CreateMap<CounterTemplate, Counter>().ReverseMap();
    }
}
