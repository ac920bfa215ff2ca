/*
 * Registers one AutoMapper map that copies payment template parameters into the template
 * container's input parameter type, matching members by name; the container sets the rest.
 */
using AutoMapper;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.PaymentTemplate.TemplateContainer;
using Garvifen.BusinessObjects.Payments;
using static System.Net.Mime.MediaTypeNames;

namespace Galdelin.Kiosk.App.Mapper
{
    public class PaymentTemplateParamsProfile : Profile
    {
        public PaymentTemplateParamsProfile()
        {
            // The keyboard type is worked out from the source's KeyboardType string after the map;
            // the mask and the codes belong to the phone number input alone.
            CreateMap<PaymentTemplateParams, PaymentTemplateInputParam>()
                .ForMember(d => d.Mask, o => o.Ignore())
                .ForMember(d => d.Codes, o => o.Ignore())
                .ForMember(d => d.Type, o => o.Ignore());
        }
    }
}
