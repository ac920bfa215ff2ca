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
        // None of these is in the template: the bill page sets the utility's services, and the
        // rest are the values its conversion to a payment reads.
        CreateMap<CommunalUtilityTemplate, CommunalUtility>()
            .ForMember(d => d.PropsStr, o => o.Ignore())
            .ForMember(d => d.PropsStrHidden, o => o.Ignore())
            .ForMember(d => d.ProhibitEditingOnMultipleServicesPage, o => o.Ignore())
            .ForMember(d => d.Variables, o => o.Ignore())
            .ForMember(d => d.CommissionsOverride, o => o.Ignore())
            .ForMember(d => d.PayId, o => o.Ignore())
            .ForMember(d => d.UtilityService, o => o.Ignore())
            .ForMember(d => d.Service, o => o.Ignore())
            .ReverseMap();
        CreateMap<CounterTemplate, Counter>().ReverseMap();
    }
}
