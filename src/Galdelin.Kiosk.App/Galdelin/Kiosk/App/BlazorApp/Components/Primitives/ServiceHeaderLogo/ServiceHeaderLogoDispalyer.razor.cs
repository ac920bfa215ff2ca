/*
 * Shows the service-type mark in a service header. When the icon is Default, it renders a
 * ServiceButton for the given payment. For any other icon value, it renders an empty div whose CSS
 * classes draw that icon. Nothing is kept between renders, so the output depends only on the two
 * parameters.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons;
using Galdelin.Kiosk.App.BlazorApp.Helpers;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Garvifen.BusinessObjects.CommunalProperties;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Primitives.ServiceHeaderLogo
{
    public class ServiceHeaderLogoDispalyer : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // Default is the only value that switches to the button. Every other ServiceTypeIcon
            // goes through the CSS path below.
            if (ServiceTypeIcon == ServiceTypeIcon.Default)
            {
                __builder.OpenComponent<ServiceButton>(0);
                __builder.AddComponentParameter(1, "ClienveldeNix", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Galdelin.Kiosk.Common.Interfaces.ClientService.IClienveldeNix>(ClienveldeNix));
                __builder.CloseComponent();
            }
            else
            {
                __builder.OpenElement(2, "div");
                // The icon's own class from GetIconClass is appended to the fixed header classes,
                // so the picture comes entirely from CSS.
                __builder.AddAttribute(3, "class", global::Galdelin.Kiosk.App.BlazorApp.Helpers.CssHelper.Combine("icon-type service-header-type-icon", global::Galdelin.Kiosk.App.BlazorApp.Helpers.ConverterHelpers.GetIconClass(ServiceTypeIcon, true, null, null)));
                __builder.AddAttribute(4, "b-bsvv2az15s");
                __builder.CloseElement();
            }
        }

        [Inject]
        protected IClienveldeNixsContext ClienveldeNixsContext { get; set; }

        [Parameter]
        public IClienveldeNix ClienveldeNix { get; set; }

        [Parameter]
        public ServiceTypeIcon ServiceTypeIcon { get; set; }

        protected IClienveldeNix Payment => ClienveldeNix ?? ClienveldeNixsContext?.CurrentItem;
    }
}
