/*
 * Lays out the standard service page: a service header with an info block outlet, the page body, a
 * service footer with a buttons outlet and a footer clock, all inside the named ComponentParams
 * cascade. Before the container it sends the current payment's service name into ServiceHeader's
 * sub-header section, so each page under this layout shows which service is being paid. The
 * payment is the ClienveldeNix parameter if it is set, and otherwise the injected context's
 * current item. Pages such as CredentialsEnter fill the footer and info block through
 * FooterButtonsSection and HeaderInfoBlockSection, which are matched by object reference. Content
 * from a page also reaches ServiceHeader's own sections, such as its header text section.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Configuration;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout.Footers;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout.Headers;
using Galdelin.Kiosk.App.BlazorApp.Components.Primitives;
using Galdelin.Kiosk.App.BlazorApp.Services.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout.Base;
using Galdelin.Kiosk.Common.Interfaces.ClientService;


namespace Galdelin.Kiosk.App.BlazorApp.Components.Layout;

public class ServicePageLayout : BaseLayoutComponent
{
    /// <summary>
    /// These are the ids CredentialsEnter uses for its footer buttons. Replacing these objects or
    /// using another layout's fields would leave the footer empty.
    /// </summary>
    public static readonly object FooterButtonsSection = new object();
    public static readonly object HeaderInfoBlockSection = new object();

    [Inject] protected IClienveldeNixsContext ClienveldeNixsContext     { get; set; } = null!;
    [Parameter]           public    IClienveldeNix ClienveldeNix { get; set; } = null!;
    
    
    /// <summary>
    /// The parameter wins over the context. If neither is set, the result is null and the
    /// sub-header stays blank.
    /// </summary>
    protected              IClienveldeNix? Payment => ClienveldeNix ?? ClienveldeNixsContext?.CurrentItem;
    
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {

        #region component Payment Summary Header

        // The service name is supplied by the layout rather than by each page, and it goes into
        // the sub-header section that ServiceHeader exposes.
        __builder.OpenComponent<Microsoft.AspNetCore.Components.Sections.SectionContent>(0);
        __builder.AddComponentParameter(1, nameof(Microsoft.AspNetCore.Components.Sections.SectionContent.SectionId), Headers.ServiceHeader.SubHeaderTextBlockSection);
        __builder.AddAttribute(2, nameof(Microsoft.AspNetCore.Components.Sections.SectionContent.ChildContent), (RenderFragment)((__builder2) => {
            // Null payment or service renders no text instead of throwing.
            __builder2.AddContent(3, Payment?.Service?.Name);
        }));
        __builder.CloseComponent();
        __builder.AddMarkupContent(4, "\n\n");

        #endregion component Payment Summary Header

        #region CascadingValue

        var __value = ComponentParams;

        __builder.OpenComponent<CascadingValue<Components.Base.CascadingParameters.ComponentParams>>(5);
        __builder.AddAttribute(6, nameof(CascadingValue<Components.Base.CascadingParameters.ComponentParams>.Value), (object?)__value);
        __builder.AddComponentParameter(7, nameof(CascadingValue<Components.Base.CascadingParameters.ComponentParams>.Name), "ComponentParams");
        __builder.AddAttribute(8, nameof(CascadingValue<Components.Base.CascadingParameters.ComponentParams>.ChildContent), (RenderFragment)((__builder2) => {
            __builder2.OpenElement(9, "div");
            __builder2.AddAttribute(10, "class", "page layout-container");

            #region component service header

            // ServiceHeader gets an outlet as its HeaderInfoBlock, so a page's content for
            // HeaderInfoBlockSection appears inside the header.
            __builder2.OpenComponent<Headers.ServiceHeader>(11);
            __builder2.AddAttribute(12, "HeaderInfoBlock", (RenderFragment)((__builder3) => {
                __builder3.OpenComponent<Microsoft.AspNetCore.Components.Sections.SectionOutlet>(13);
                __builder3.AddComponentParameter(14, "SectionId", HeaderInfoBlockSection);
                __builder3.CloseComponent();
            }));
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(15, "\n        ");

            #endregion component service header


            #region component main
           
                __builder2.OpenElement(16, "main");
            __builder2.AddAttribute(17, "class", "d-flex layout-content");
            // Body is the routed page; its own SectionContent blocks send content into the header
            // and footer around it.
            __builder2.AddContent(18, Body);
            __builder2.CloseElement();
            __builder2.AddMarkupContent(19, "\n        ");

            #endregion component main


            #region component service footer

            // ServiceFooter's ButtonsContent is only the outlet for FooterButtonsSection, so
            // without a page's SectionContent the footer has no buttons.
            __builder2.OpenComponent<ServiceFooter>(20);
            __builder2.AddAttribute(21, "ButtonsContent", (RenderFragment)((__builder3) => {
                __builder3.OpenComponent<Microsoft.AspNetCore.Components.Sections.SectionOutlet>(22);
                __builder3.AddComponentParameter(23, "SectionId", FooterButtonsSection);
                __builder3.CloseComponent();
            }));
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(24, "\n        ");
            
            #endregion service footer

            #region component footer-clock

            // The clock is the last element inside the container div, which closes right after it.
            __builder2.OpenComponent<FooterClock>(25);
            __builder2.AddComponentParameter(26, "CssClass", "foter-clock-margin-b");
            __builder2.CloseComponent();
            __builder2.CloseElement();

            #endregion clock


        }));
        __builder.CloseComponent();
        #endregion CascadingValue

    }


}
