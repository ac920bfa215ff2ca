/*
 * Builds the main page header out of five named slots. Each slot's default content is declared
 * through a SectionContent keyed by one of the static id objects. The header element then places a
 * SectionOutlet for each id in a fixed left-to-right order: logo, search, payment lookup, personal
 * area, clock. Because the ids are public static objects, other components can render their own
 * SectionContent with the same id to change what appears in a slot. The header re-renders whenever
 * ComponentParams raises OnChanged and stops listening when disposed.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons;
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons.LanguageSelector;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.App.BlazorApp.Components.Primitives.HeaderClockComponenet;
using Galdelin.Kiosk.App.BlazorApp.State.Interfaces.UI;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Sections;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Layout.Headers;

public partial class MainPageHeader : BaseComponent
{
    /// <summary>
    /// Page navigation and popups behind the header buttons go through this injected manager, and
    /// it is only called from the click callbacks built in BuildRenderTree.
    /// </summary>
    [Inject] public IAppUIManager UIManager { get; set; }
    protected override void OnInitialized()
    {
        // Re-render whenever the shared parameters report a change, so slot content that reads
        // them stays current.
        ComponentParams.OnChanged += StateHasChanged;
    }

    public override void Dispose()
    {
        // Unsubscribe before base disposal so the ComponentParams object no longer holds, or calls
        // into, this disposed component.
        ComponentParams.OnChanged -= StateHasChanged;
        base.Dispose();
    }
    /// <summary>
    /// Section ids compare by reference, so each plain object instance is a unique key. Making them
    /// static lets any component in the app target the same slot.
    /// </summary>
    public static readonly object HeaderPsLogo = new object();
    public static readonly object HeaderSearch = new object();
    public static readonly object HeaderPayStatus = new object();
    public static readonly object HeaderPersonalArea = new object();
    public static readonly object HeaderClock = new object();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // In the logo slot the logo image is placed inside a MenuActivatorButton, so pressing the
        // logo acts through that button.
        builder.OpenComponent<SectionContent>(0);
        builder.AddComponentParameter(1, "SectionId", HeaderPsLogo);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(logo =>
        {
            logo.OpenComponent<MenuActivatorButton>(3);
            logo.AddComponentParameter(4, "CssClass", "main-header-logo-image-margin");
            logo.AddAttribute(5, "ChildContent", (RenderFragment)(image =>
            {
                image.AddMarkupContent(6, "<div class=\"base-logo-image main-header-logo-image\"></div>");
            }));
            logo.CloseComponent();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(7, "\n");

        builder.OpenComponent<SectionContent>(8);
        builder.AddComponentParameter(9, "SectionId", HeaderSearch);
        builder.AddAttribute(10, "ChildContent", (RenderFragment)(search =>
        {
            search.OpenComponent<HeaderSearchButton>(11);
            search.AddComponentParameter(12, "CssClass", "main-header-buttons-margin-top header-button-height main-header-buttons-first");
            // Creating the callback with this as receiver makes the header the callback target, so
            // the framework re-renders this component after UIManager.LoadSerchPage(true) runs.
            search.AddComponentParameter(13, "OnClickAction", EventCallback.Factory.Create(this, () => UIManager.LoadSerchPage(true)));
            search.CloseComponent();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(14, "\n");

        builder.OpenComponent<SectionContent>(15);
        builder.AddComponentParameter(16, "SectionId", HeaderPayStatus);
        builder.AddAttribute(17, "ChildContent", (RenderFragment)(payStatus =>
        {
            payStatus.OpenComponent<HeaderSearchPaymentButton>(18);
            payStatus.AddComponentParameter(19, "CssClass", "main-header-buttons-margin-top header-button-height");
            payStatus.AddComponentParameter(20, "OnClickAction", EventCallback.Factory.Create(this, () => UIManager.LoadPaymentInfoPage(true)));
            payStatus.CloseComponent();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(21, "\n");

        builder.OpenComponent<SectionContent>(22);
        builder.AddComponentParameter(23, "SectionId", HeaderPersonalArea);
        builder.AddAttribute(24, "ChildContent", (RenderFragment)(personalArea =>
        {
            // Unlike search and payment lookup, the personal area button gets no OnClickAction
            // from here; only its CSS classes are set.
            personalArea.OpenComponent<HeaderPersonalAreaButton>(25);
            personalArea.AddComponentParameter(26, "CssClass", "main-header-buttons-margin-top header-button-height");
            personalArea.CloseComponent();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(27, "\n");

        // The clock slot stacks the clock above a row holding the info button and the language
        // button.
        builder.OpenComponent<SectionContent>(28);
        builder.AddComponentParameter(29, "SectionId", HeaderClock);
        builder.AddAttribute(30, "ChildContent", (RenderFragment)(clock =>
        {
            clock.OpenElement(31, "div");
            clock.AddAttribute(32, "class", "stack-panel-vertical header-clock-container");
            clock.OpenComponent<HeaderClock>(33);
            clock.CloseComponent();
            clock.AddMarkupContent(34, "\n        ");
            clock.OpenElement(35, "div");
            clock.AddAttribute(36, "class", "stack-panel-horizontal header-clock-btn-container");
            clock.OpenComponent<MainButton>(37);
            clock.AddComponentParameter(38, "CssClass", "btn-base btn-right-image header-button-height btn-primary-5-solid header-small-btn");
            // The info button asks UIManager to show the info popup, passing 60 as its argument.
            clock.AddComponentParameter(39, "OnClickAction", EventCallback.Factory.Create(this, () => UIManager.ShowInfoPSPopup(60)));
            clock.AddAttribute(40, "ChildContent", (RenderFragment)(info =>
            {
                info.OpenComponent<Translate>(41);
                info.AddComponentParameter(42, "Uid", 2589);
                info.AddComponentParameter(43, "DefaultValue", "ІНФО");
                info.CloseComponent();
            }));
            clock.CloseComponent();
            clock.AddMarkupContent(44, "\n            ");
            clock.OpenComponent<LanguageButton>(45);
            clock.CloseComponent();
            clock.CloseElement();
            clock.CloseElement();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(46, "\n");

        // Nothing in the sections above is visible by itself; these outlets render whatever
        // content is currently registered for each id, in this order.
        builder.OpenElement(47, "header");
        builder.AddAttribute(48, "class", "d-flex align-items-center main-header");
        builder.OpenElement(49, "div");
        builder.AddAttribute(50, "class", "main-header-container");
        builder.OpenComponent<SectionOutlet>(51);
        builder.AddComponentParameter(52, "SectionId", HeaderPsLogo);
        builder.CloseComponent();
        builder.AddMarkupContent(53, "\n        ");
        builder.OpenComponent<SectionOutlet>(54);
        builder.AddComponentParameter(55, "SectionId", HeaderSearch);
        builder.CloseComponent();
        builder.AddMarkupContent(56, "\n        ");
        builder.OpenComponent<SectionOutlet>(57);
        builder.AddComponentParameter(58, "SectionId", HeaderPayStatus);
        builder.CloseComponent();
        builder.AddMarkupContent(59, "\n        ");
        builder.OpenComponent<SectionOutlet>(60);
        builder.AddComponentParameter(61, "SectionId", HeaderPersonalArea);
        builder.CloseComponent();
        builder.AddMarkupContent(62, "\n        ");
        builder.OpenComponent<SectionOutlet>(63);
        builder.AddComponentParameter(64, "SectionId", HeaderClock);
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(65, "\n    <div></div>");
        builder.CloseElement();
    }
}
