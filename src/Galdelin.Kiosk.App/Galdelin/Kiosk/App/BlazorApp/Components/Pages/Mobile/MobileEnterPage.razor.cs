/*
 * Renders the mobile top-up phone-entry screen and hands the entered number to the next step.
 * BuildRenderTree fills the layout's footer and header sections, then lays out a phone input, hint
 * text and advert on the left and a number keyboard and agreement panel on the right. The phone
 * input and keyboard share the base page's InputMediator. The input and the agreement panel report
 * their state back through callbacks into InputComplete and IsAgreed, which together decide
 * whether Next is enabled. The phone input writes the number into the payment's tel_number, and
 * Next goes on as the input pages do.
 */
using AutoMapper;
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.Phone;
using Galdelin.Kiosk.App.BlazorApp.Components.Keyboards;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout.Headers;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Panels.Agreement;
using Galdelin.Kiosk.App.BlazorApp.Components.Primitives.Ads;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Repository.Interfaces;
using Galdelin.Kiosk.Interfaces.DB;
using Galdelin.Kiosk.Utilities.ExtensionHelpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Sections;
using Microsoft.AspNetCore.Components.Web;
using Garvifen.BusinessObjects.Ad;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.Mobile;

[Layout(typeof(ServicePageLayout))]
[Route("/Mobile/Mobile_PhoneEnter")]
public class MobileEnterPage : InputPage
{
    /// <summary>
    /// Added as a valueless attribute to every element this page emits, so style rules keyed on it
    /// match all of them.
    /// </summary>
    private const string ScopeAttribute = "b-pxj4vf1qx2";

    protected override bool ShowPreInfoMessageBox => true;

    [Inject]
    public IDBServices DBServices { get; set; }

    [Inject]
    public IButtonsRepository ButtonsRepository { get; set; }

    [Inject]
    public IMapper Mapper { get; set; }

    protected override string InputName => "Phone";

    protected PhoneInput PhoneInput { get; set; }

    /// <summary>
    /// Both flags must be true: for example, ticking the agreement while the number is still
    /// incomplete leaves Next disabled.
    /// </summary>
    protected override bool IsNextButtonDisabled => !IsAgreed || !InputComplete;

    /// <summary>
    /// The phone input writes the number into the payment's tel_number (its BindToProperty), so
    /// Next goes on as the input pages do.
    /// </summary>
    public override Task OnNext() => base.OnNext();

    /// <summary>
    /// Sequence numbers are fixed literals per call site so that Blazor's diffing can match frames
    /// between renders; renumbering or reusing them changes how updates are applied.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Fills the layout's footer section instead of rendering the buttons inline. Only Next
        // receives parameters.
        builder.OpenComponent<SectionContent>(0);
        builder.AddComponentParameter(1, "SectionId", ServicePageLayout.FooterButtonsSection);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(footer =>
        {
            footer.OpenComponent<BackButton>(3);
            footer.CloseComponent();
            footer.OpenComponent<HomeButton>(5);
            footer.CloseComponent();
            footer.OpenComponent<OfferButton>(7);
            footer.CloseComponent();
            footer.OpenComponent<NextButton>(9);
            // The Disabled value is read on each render, so it follows changes to IsAgreed and
            // InputComplete.
            footer.AddComponentParameter(10, "Disabled", IsNextButtonDisabled);
            footer.AddComponentParameter(11, "OnClickAction", EventCallback.Factory.Create(this, OnNext));
            footer.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<SectionContent>(13);
        // Puts the translated heading into the header's text block section, with a built-in
        // default text.
        builder.AddComponentParameter(14, "SectionId", ServiceHeader.HeaderTextBlockSection);
        builder.AddAttribute(15, "ChildContent", (RenderFragment)(header =>
        {
            header.OpenComponent<Translate>(16);
            header.AddComponentParameter(17, "Uid", 2384);
            header.AddComponentParameter(18, "DefaultValue", "ВВЕДІТЬ НОМЕР ТЕЛЕФОНУ");
            header.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "service-page-content-wrapper max-heigth-690");
        builder.AddAttribute(22, ScopeAttribute);

        builder.OpenElement(23, "div");
        builder.AddAttribute(24, "class", "service-page-left-section");
        builder.AddAttribute(25, ScopeAttribute);

        builder.OpenComponent<PhoneInput>(26);
        // The display pattern comes from InputParamData's mask, with a fixed pattern passed as the
        // fallback value.
        builder.AddComponentParameter(27, "DisplayPattern", InputParamData?.Mask.GetValueOrDefault("+38 (000) 000 00 00"));
        builder.AddComponentParameter(28, "Codes", InputParamData.Codes);
        // The same InputMediator instance is passed to NumberKeyboard below, linking the input and
        // the keyboard.
        builder.AddComponentParameter(29, "InputMediator", InputMediator);
        builder.AddComponentParameter(30, "BindToProperty", "tel_number");
        builder.AddComponentParameter(31, "CssClass", "");
        builder.AddComponentParameter(32, "IsComplete", InputComplete);
        // The callback is created with this page as receiver, so setting InputComplete also
        // re-renders the page and refreshes the Next button.
        builder.AddComponentParameter(33, "IsCompleteChanged", EventCallback.Factory.Create<bool>(this, (bool value) => InputComplete = value));
        builder.AddComponentReferenceCapture(34, component => PhoneInput = (PhoneInput)component);
        builder.CloseComponent();

        builder.OpenElement(36, "div");
        builder.AddAttribute(37, "class", "service-page-left-section-under-input width-660");
        builder.AddAttribute(38, ScopeAttribute);

        builder.OpenElement(39, "div");
        builder.AddAttribute(40, "class", "service-page-left-section-under-input-text");
        builder.AddAttribute(41, ScopeAttribute);
        builder.OpenElement(42, "p");
        builder.AddAttribute(43, ScopeAttribute);
        builder.OpenComponent<Translate>(44);
        builder.AddComponentParameter(45, "Uid", 213);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();

        // The advert slot is chosen by AdPlace.MobilePhoneEnter and sits under the hint text
        // inside the left section.
        builder.OpenComponent<AdBanner>(47);
        builder.AddComponentParameter(48, "Place", AdPlace.MobilePhoneEnter);
        builder.AddComponentParameter(49, "CssClass", "ad-banner-bottom");
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(51, "div");
        builder.AddAttribute(52, "class", "service-page-right-section");
        builder.AddAttribute(53, ScopeAttribute);

        builder.OpenComponent<NumberKeyboard>(54);
        builder.AddComponentParameter(55, "InputMediator", InputMediator);
        builder.CloseComponent();

        // This is a two-way binding: IsAgreed flows in, and changes flow back through the
        // callback, which re-renders the page.
        builder.OpenComponent<AgreementSmall>(57);
        builder.AddComponentParameter(58, "IsAgreed", IsAgreed);
        builder.AddComponentParameter(59, "IsAgreedChanged", EventCallback.Factory.Create<bool>(this, (bool value) => IsAgreed = value));
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseElement();
    }
}
