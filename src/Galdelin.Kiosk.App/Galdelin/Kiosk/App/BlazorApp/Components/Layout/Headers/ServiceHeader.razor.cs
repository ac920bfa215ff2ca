/*
 * Renders the header of a service page as two columns. The left column can show a service logo
 * slot, then a main header text slot and, unless single-line mode is on, a sub-header slot. The
 * right column shows whatever HeaderInfoBlock the caller passes. Text slots are filled by other
 * components through SectionContent with the static ids, while the logo slot gets a default
 * ServiceButton from here. The UseTextHeader and UseSingleLineHeader flags on ComponentParams
 * choose the layout, and when they change the header re-renders through OnChanged.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Base;
using Microsoft.AspNetCore.Components;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.App.BlazorApp.Helpers;
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Sections;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Layout.Headers;

public partial class ServiceHeader : BaseComponent
{
    [Inject] protected IClienveldeNixsContext ClienveldeNixsContext { get; set; }

    [Parameter] public IClienveldeNix ClienveldeNix { get; set; }
    /// <summary>
    /// Resolves the payment to show: the ClienveldeNix parameter when set, otherwise the context's
    /// current item, and null when both are missing or no context was injected.
    /// </summary>
    protected IClienveldeNix Payment => ClienveldeNix ?? ClienveldeNixsContext?.CurrentItem;

    /// <summary>
    /// These are reference-identity section ids, shared by all components that fill this header's
    /// slots.
    /// </summary>
    public static readonly object HeaderServiceLogoSection = new object();
    public static readonly object HeaderTextBlockSection = new object();
    public static readonly object SubHeaderTextBlockSection = new object();
    [Parameter] public RenderFragment HeaderInfoBlock { get; set; }
    protected override void OnInitialized()
    {
        ComponentParams.OnChanged += StateHasChanged;
    }

    public override void Dispose()
    {
        ComponentParams.OnChanged -= StateHasChanged;
        base.Dispose();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SectionContent>(0);
        builder.AddComponentParameter(1, "SectionId", HeaderServiceLogoSection);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(logo =>
        {
            logo.OpenComponent<ServiceButton>(3);
            // The default logo is a ServiceButton for the resolved Payment, with
            // IgnoreIsActive set to true.
            logo.AddComponentParameter(4, "ClienveldeNix", Payment);
            logo.AddComponentParameter(5, "IgnoreIsActive", true);
            logo.CloseComponent();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(6, "\n\n");

        builder.OpenElement(7, "header");
        builder.AddAttribute(8, "class", "d-flex align-items-center header-container");
        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "flex-grow-1 d-flex heder-colunm-1");
        // In text-header mode the logo outlet is left out entirely, so any logo content registered
        // for that section is not shown.
        if (!ComponentParams.UseTextHeader)
        {
            builder.OpenComponent<SectionOutlet>(11);
            builder.AddComponentParameter(12, "SectionId", HeaderServiceLogoSection);
            builder.CloseComponent();
        }
        // The width class is fixed, while the description class is picked by UseTextHeader.
        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", CssHelper.Combine("header-text-width",
            new[] { CssHelper.IfTrue(ComponentParams.UseTextHeader, "text-header-desc", "service-header-desc") }));
        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", CssHelper.Combine("green-header-txt truncate",
            new[] { CssHelper.IfFalse(ComponentParams.UseSingleLineHeader, "green-header-txt-margin-bott", null) }));
        builder.OpenComponent<SectionOutlet>(17);
        builder.AddComponentParameter(18, "SectionId", HeaderTextBlockSection);
        builder.CloseComponent();
        builder.CloseElement();
        // With UseSingleLineHeader the sub-header row is skipped, and the main line above also
        // drops its bottom-margin class.
        if (!ComponentParams.UseSingleLineHeader)
        {
            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "sub-header-txt truncate");
            builder.OpenComponent<SectionOutlet>(21);
            builder.AddComponentParameter(22, "SectionId", SubHeaderTextBlockSection);
            builder.CloseComponent();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(23, "\n    ");
        builder.OpenElement(24, "div");
        builder.AddAttribute(25, "class", "heder-colunm-2");
        // A null HeaderInfoBlock renders nothing, which leaves the second column empty.
        builder.AddContent(26, HeaderInfoBlock);
        builder.CloseElement();
        builder.CloseElement();
    }
}
