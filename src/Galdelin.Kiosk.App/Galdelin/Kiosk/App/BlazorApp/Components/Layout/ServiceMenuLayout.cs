/*
 * Lays out service menu screens: a container with a menu background holding the page body, a
 * service footer and a footer clock, inside the named ComponentParams cascade. Unlike the service
 * page layouts, it renders no header and places no sub-header text, so only footer buttons can be
 * sent in from a page. A page provides them with SectionContent aimed at this class's
 * FooterButtonsSection. Ids from other layouts are separate objects and render nothing here.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout.Footers;
using Galdelin.Kiosk.App.BlazorApp.Components.Keyboards;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout.Headers;
using Galdelin.Kiosk.App.BlazorApp.Components.Primitives;
using Galdelin.Kiosk.App.BlazorApp.Services.Interfaces;
using Galdelin.Kiosk.App.BlazorApp.State.Interfaces.Inputs;
using Galdelin.Kiosk.Data.Enums;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.App.BlazorApp.Components.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout.Base;
using Microsoft.JSInterop;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Layout;


public class ServiceMenuLayout : BaseLayoutComponent
{
    /// <summary>
    /// This is the only section id this layout offers. It is matched by reference against the
    /// SectionContent a page supplies, so it must stay a single static instance.
    /// </summary>
    public static readonly object FooterButtonsSection = new object();
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        #region CascadingValue

        var __value = ComponentParams;

        __builder.OpenComponent<CascadingValue<Components.Base.CascadingParameters.ComponentParams>>(0);
        __builder.AddAttribute(1, nameof(CascadingValue<Components.Base.CascadingParameters.ComponentParams>.Value), (object?)__value);
        __builder.AddComponentParameter(2, nameof(CascadingValue<Components.Base.CascadingParameters.ComponentParams>.Name), "ComponentParams");
        __builder.AddAttribute(3, nameof(CascadingValue<Components.Base.CascadingParameters.ComponentParams>.ChildContent), (RenderFragment)((__builder2) => {
            
            
            #region component/div

            __builder2.OpenElement(4, "div");
            // The service-menu-background class is what sets this container apart from the other
            // service layouts.
            __builder2.AddAttribute(5, "class", "page layout-container service-menu-background");
            #region component/main

                __builder2.OpenElement(6, "main");
            __builder2.AddAttribute(7, "class", "d-flex layout-content");
            // Body is the routed menu page and fills the main area above the footer.
            __builder2.AddContent(8, Body);
            __builder2.CloseElement();
            __builder2.AddMarkupContent(9, "\n        ");

            #endregion component main


            #region component service footer

            // ServiceFooter's ButtonsContent is just an outlet for FooterButtonsSection, so every
            // footer button comes from the page being shown.
            __builder2.OpenComponent<ServiceFooter>(10);
            __builder2.AddAttribute(11, "ButtonsContent", (RenderFragment)((__builder3) => {
                __builder3.OpenComponent<Microsoft.AspNetCore.Components.Sections.SectionOutlet>(12);
                __builder3.AddComponentParameter(13, "SectionId", FooterButtonsSection);
                __builder3.CloseComponent();
            }));
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(14, "\n        ");
            
            #endregion service footer

            #region component footer-clock

            // The clock is the last element inside the container div, which closes right after it.
            __builder2.OpenComponent<FooterClock>(15);
            __builder2.AddComponentParameter(16, "CssClass", "foter-clock-margin-b");
            __builder2.CloseComponent();
            __builder2.CloseElement();

            #endregion clock

            #endregion component div


        }));
        __builder.CloseComponent();
        #endregion CascadingValue

    }
}
