/*
 * Arranges a page as a service header, the page body in main, a service footer and a footer clock,
 * all inside a container that receives the named ComponentParams cascade. Pages fill the header's
 * info block and the footer's buttons by sending SectionContent to HeaderInfoBlockSection and
 * FooterButtonsSection; the layout only places the matching SectionOutlets. Section ids are
 * matched by object reference, so a page must use this class's fields. Fields with the same names
 * on another layout are different objects and lead nowhere here.
 */
using Microsoft.AspNetCore.Components;
using Galdelin.Kiosk.App.BlazorApp.Services.Interfaces;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Configuration;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout.Headers;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout.Footers;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Primitives;
using Microsoft.Extensions.DependencyInjection;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Layout;

public class PopupWithServiceHeaderLayout : BaseLayoutComponent
{
    /// <summary>
    /// Each id is a single object instance shared for the application's lifetime. Only its identity
    /// matters, so it must never be replaced by a new object.
    /// </summary>
    public static readonly object FooterButtonsSection = new object();
    public static readonly object HeaderInfoBlockSection = new object();

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        #region CascadingValue

        var __value = ComponentParams;

        __builder.OpenComponent<CascadingValue<Components.Base.CascadingParameters.ComponentParams>>(0);
        __builder.AddAttribute(1, nameof(CascadingValue<Components.Base.CascadingParameters.ComponentParams>.Value), (object?)__value);
        __builder.AddComponentParameter(2, nameof(CascadingValue<Components.Base.CascadingParameters.ComponentParams>.Name), "ComponentParams");
        __builder.AddAttribute(3, nameof(CascadingValue<Components.Base.CascadingParameters.ComponentParams>.ChildContent), (RenderFragment)((__builder2) => {
            __builder2.OpenElement(4, "div");
            __builder2.AddAttribute(5, "class", "page layout-container");
            __builder2.OpenComponent<ServiceHeader>(6);
            // ServiceHeader receives an outlet as its HeaderInfoBlock, so whatever a page sends to
            // HeaderInfoBlockSection appears inside the header.
            __builder2.AddAttribute(7, "HeaderInfoBlock", (RenderFragment)((__builder3) => {
                __builder3.OpenComponent<Microsoft.AspNetCore.Components.Sections.SectionOutlet>(8);
                __builder3.AddComponentParameter(9, "SectionId", HeaderInfoBlockSection);
                __builder3.CloseComponent();
            }));
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(10, "\n        ");

            
            __builder2.OpenElement(11, "main");
            __builder2.AddAttribute(12, "class", "d-flex layout-content");
            // The routed page body renders between the header and the footer.
            __builder2.AddContent(13, Body);
            __builder2.CloseElement();
            __builder2.AddMarkupContent(14, "\n        ");
            
            
        
            __builder2.OpenComponent<ServiceFooter>(15);
            // The footer's buttons area holds only an outlet; without a page sending
            // SectionContent to FooterButtonsSection, the area stays empty.
            __builder2.AddAttribute(16, "ButtonsContent", (RenderFragment)((__builder3) => {
                __builder3.OpenComponent<Microsoft.AspNetCore.Components.Sections.SectionOutlet>(17);
                __builder3.AddComponentParameter(18, "SectionId", FooterButtonsSection);
                __builder3.CloseComponent();
            }));
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(19, "\n        ");
            // The clock comes after the footer and inside the container div, which closes right
            // after it.
            __builder2.OpenComponent<FooterClock>(20);
            __builder2.AddComponentParameter(21, "CssClass", "foter-clock-margin-b");
            __builder2.CloseComponent();
            __builder2.CloseElement();
        }));
        __builder.CloseComponent();
        #endregion CascadingValue
    }
}
