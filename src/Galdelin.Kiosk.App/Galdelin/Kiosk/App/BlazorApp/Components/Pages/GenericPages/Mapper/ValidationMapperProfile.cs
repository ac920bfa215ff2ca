/*
 * Configures AutoMapper to wrap a payment-variables proxy in a validation response, passing the
 * proxy itself as the variables and the page's fields the server sent as JSON under
 * generic_properties_list as the properties.
 */
using AutoMapper;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Data;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Garvifen.BusinessObjects.GenericPageProperties;
using Garvifen.BusinessObjects.GenericPageProperties.Properties;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Mapper;

public class ValidationMapperProfile : Profile
{
    public ValidationMapperProfile()
    {
        CreateMap<IPaymentVariablesProxy, ValidationResponseData>()
            .ForMember(d => d.Properties, opt => opt.MapFrom(src => src.JsonValueFor<List<Property>>(GenericDataKeys.PropertiesList)))
            .ForMember(d => d.Variables, opt => opt.MapFrom(src => src));
    }
}
