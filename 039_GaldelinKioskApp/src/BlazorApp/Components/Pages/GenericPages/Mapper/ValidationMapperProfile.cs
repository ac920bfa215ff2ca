/*
 * Configures AutoMapper to wrap a payment-variables proxy in a validation response, passing the
 * proxy itself as the variables.
 */
using AutoMapper;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Data;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Garvifen.BusinessObjects.GenericPageProperties.Properties;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Mapper;

public class ValidationMapperProfile : Profile
{
    public ValidationMapperProfile()
    {
        // Properties are ignored and keep ValidationResponseData's default.
        CreateMap<IPaymentVariablesProxy, ValidationResponseData>()
            .ForMember(d => d.Properties, opt => opt.Ignore())
            .ForMember(d => d.Variables, opt => opt.MapFrom(src => src));
    }
}
