/*
 * Registers one AutoMapper map that copies payment template parameters into the template
 * container's input parameter type, matching members by name.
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
            CreateMap<PaymentTemplateParams, PaymentTemplateInputParam>();
        }
    }
}
