/*
 * Lays out service pages without a service header: the page body, a service footer with a buttons
 * outlet and a footer clock, wrapped in the named ComponentParams cascade. Before the container it
 * sends the current payment's service name into ServiceHeader's sub-header section, but this
 * layout places no outlet for that section itself. The payment comes from the ClienveldeNix
 * parameter when it is set, and otherwise from the injected context's current item. Pages add
 * footer buttons through this class's FooterButtonsSection, which is matched by object reference.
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

public class ServicePageHederlessLayout : BaseLayoutComponent
{
    /// <summary>
    /// Like the other layouts' ids, these are matched by reference. A page built for
    /// ServicePageLayout uses that class's objects, and those do not reach this layout's outlet.
    /// </summary>
    public static readonly object FooterButtonsSection = new object();
    public static readonly object HeaderInfoBlockSection = new object();

    [Inject] protected IClienveldeNixsContext ClienveldeNixsContext     { get; set; } = null!;
    [Parameter]           public    IClienveldeNix ClienveldeNix         { get; set; } = null!;
    
    /// <summary>
    /// The parameter takes precedence. For example, with no ClienveldeNix passed and the context
    /// holding a current item, that item is used. When both are null, the result is null and no
    /// service name is shown.
    /// </summary>
    protected              IClienveldeNix? Payment => ClienveldeNix ?? ClienveldeNixsContext?.CurrentItem;
    
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {

        #region component Payment Summary Header

        // The layout itself acts as a section source here. The service name is sent to
        // ServiceHeader's sub-header section and renders only where an outlet for that id is
        // placed.
        __builder.OpenComponent<Microsoft.AspNetCore.Components.Sections.SectionContent>(0);
        __builder.AddComponentParameter(1, nameof(Microsoft.AspNetCore.Components.Sections.SectionContent.SectionId), Headers.ServiceHeader.SubHeaderTextBlockSection);
        __builder.AddAttribute(2, nameof(Microsoft.AspNetCore.Components.Sections.SectionContent.ChildContent), (RenderFragment)((__builder2) => {
            // A null payment or service makes this null, which renders no text.
            __builder2.AddContent(3, Payment?.Service?.Name);
        }));
        __builder.CloseComponent();
        __builder.AddMarkupContent(4, "\n\n");

        #endregion component Payment Summary Header

        #region CascadingValue

        var __value = ComponentParams;

        // Sequence numbers continue from the section above so that every frame in this method
        // keeps a unique, fixed number.
        __builder.OpenComponent<CascadingValue<Components.Base.CascadingParameters.ComponentParams>>(5);
        __builder.AddAttribute(6, nameof(CascadingValue<Components.Base.CascadingParameters.ComponentParams>.Value), (object?)__value);
        __builder.AddComponentParameter(7, nameof(CascadingValue<Components.Base.CascadingParameters.ComponentParams>.Name), "ComponentParams");
        __builder.AddAttribute(8, nameof(CascadingValue<Components.Base.CascadingParameters.ComponentParams>.ChildContent), (RenderFragment)((__builder2) => {
            __builder2.OpenElement(9, "div");
            __builder2.AddAttribute(10, "class", "page layout-container");

            #region component main

            __builder2.OpenElement(11, "main");
            __builder2.AddAttribute(12, "class", "d-flex layout-content");
            // Without a header, the page body is the first element in the container.
            __builder2.AddContent(13, Body);
            __builder2.CloseElement();
            __builder2.AddMarkupContent(14, "\n        ");

            #endregion component main


            #region component service footer

            // Footer buttons come only from a page's SectionContent for this class's
            // FooterButtonsSection.
            __builder2.OpenComponent<ServiceFooter>(15);
            __builder2.AddAttribute(16, "ButtonsContent", (RenderFragment)((__builder3) => {
                __builder3.OpenComponent<Microsoft.AspNetCore.Components.Sections.SectionOutlet>(17);
                __builder3.AddComponentParameter(18, "SectionId", FooterButtonsSection);
                __builder3.CloseComponent();
            }));
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(19, "\n        ");
            
            #endregion service footer

            #region component footer-clock

            // The clock is the last element inside the container div, which closes right after it.
            __builder2.OpenComponent<FooterClock>(20);
            __builder2.AddComponentParameter(21, "CssClass", "foter-clock-margin-b");
            __builder2.CloseComponent();
            __builder2.CloseElement();

            #endregion clock


        }));
        __builder.CloseComponent();
        #endregion CascadingValue

    }


}
