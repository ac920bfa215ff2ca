/*
 * Page where the customer dials a shown number, listens to a dictated code and keys it in. It
 * fills the layout's footer and header sections through SectionContent and renders a CodeInput
 * bound to the otp_code_ft variable. Beside it is a NumberKeyboard that shares the same
 * InputMediator, and a PageTimer sized by CurrentTimeout. The two-way IsComplete binding feeds
 * InputComplete, which in turn enables the Next button. Submission, timer expiry and recall
 * handling come from ClientIdentificationCodeEnterPage.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.PhoneNumberVerification.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.PhoneNumberVerification.Components;
using Galdelin.Kiosk.App.BlazorApp.Components.Primitives.Timers.PageTimers;
using Galdelin.Kiosk.CommonExtentions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Sections;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout.Headers;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.App.BlazorApp.Components.Keyboards;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.PhoneNumberVerification.CallYourselfEnterCode;

[Route("/PhoneNumberVerification/CallYourselfEnterCode")]
[Layout(typeof(ServicePageLayout))]
public class CallYourselfEnterCodePage : ClientIdentificationCodeEnterPage
{
    /// <summary>
    /// Timer is assigned only by the reference capture in BuildRenderTree, so starting it here
    /// depends on the page having rendered once; base.OnLoadedAsync then calls Timer.Start again
    /// before continuing.
    /// </summary>
    protected override async Task OnLoadedAsync()
    {
        // Removes the use_сall_yourself_method variable from ClienveldeNix on every load of this
        // page.
        ClienveldeNix.Remove("use_сall_yourself_method");
        Timer.Start();
        await base.OnLoadedAsync();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The footer buttons are placed into the layout's FooterButtonsSection rather than
        // rendered in place.
        builder.OpenComponent<SectionContent>(0);
        builder.AddComponentParameter(1, "SectionId", ServicePageLayout.FooterButtonsSection);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(footer =>
        {
            footer.OpenComponent<BackButton>(3);
            // Back goes through OnBack, which removes otp_code_ft so that a partly entered code is
            // not kept.
            footer.AddComponentParameter(4, "OnClickAction", EventCallback.Factory.Create(this, new Func<Task>(OnBack)));
            footer.CloseComponent();
            footer.OpenComponent<HomeButton>(5);
            // Home stays disabled for as long as ClienveldeNixsContext reports the payment as
            // paused.
            footer.AddComponentParameter(6, "Disabled", ClienveldeNixsContext.IsPaymentPaused);
            footer.CloseComponent();
            footer.OpenComponent<NextButton>(7);
            footer.AddComponentParameter(8, "CssClass", "btn-next-big-size");
            // IsNextButtonDisabled is !InputComplete, so Next becomes clickable only after the
            // CodeInput reports completion through IsCompleteChanged.
            footer.AddComponentParameter(9, "Disabled", IsNextButtonDisabled);
            footer.AddComponentParameter(10, "OnClickAction", EventCallback.Factory.Create(this, new Func<Task>(OnNext)));
            footer.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<SectionContent>(11);
        builder.AddComponentParameter(12, "SectionId", ServiceHeader.HeaderTextBlockSection);
        builder.AddAttribute(13, "ChildContent", (RenderFragment)(header =>
        {
            header.OpenComponent<Translate>(14);
            header.AddComponentParameter(15, "Uid", 3038);
            header.AddComponentParameter(16, "DefaultValue", "ВВЕДІТЬ НАДИКТОВАНИЙ КОД");
            header.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<SectionContent>(17);
        builder.AddComponentParameter(18, "SectionId", ServiceHeader.SubHeaderTextBlockSection);
        builder.AddAttribute(19, "ChildContent", (RenderFragment)(subHeader =>
        {
            subHeader.OpenComponent<Translate>(20);
            subHeader.AddComponentParameter(21, "Uid", 3039);
            subHeader.AddComponentParameter(22, "DefaultValue", "Підтвердження платіжної операції");
            subHeader.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenElement(23, "div");
        builder.AddAttribute(24, "class", "service-page-content-wrapper max-heigth-690");

        builder.OpenElement(25, "div");
        builder.AddAttribute(26, "class", "service-page-left-section");

        // The entered code is bound to the otp_code_ft payment variable, which OnBack removes.
        builder.OpenComponent<CodeInput>(27);
        // The same InputMediator instance goes to the NumberKeyboard below; the keyboard has no
        // other link to this input on the page.
        builder.AddComponentParameter(28, "InputMediator", InputMediator);
        builder.AddComponentParameter(29, "CssClass", "width-660");
        builder.AddComponentParameter(30, "BindToProperty", "otp_code_ft");
        builder.AddComponentParameter(31, "InputComplete", EventCallback.Factory.Create(this, new Func<Task>(OnInputComplete)));
        builder.AddComponentParameter(32, "IsComplete", InputComplete);
        // Completion state flows back into InputComplete; because the callback is created with
        // this page as receiver, the page re-renders and the Next button's Disabled value updates.
        builder.AddComponentParameter(33, "IsCompleteChanged", EventCallback.Factory.Create<bool>(this, value => InputComplete = value));
        // Captures the instance as Code. The base page reads its Text in OnNext and
        // OnInputComplete, and calls ClearAll on it after a failed validation when auto-complete
        // is on.
        builder.AddComponentReferenceCapture(34, value => Code = (CodeInput)value);
        builder.CloseComponent();

        builder.OpenElement(35, "div");
        builder.AddAttribute(36, "class", "service-page-left-section-under-input");

        builder.OpenElement(37, "div");
        builder.AddAttribute(38, "class", "service-page-left-section-under-input-text");
        builder.OpenElement(39, "p");
        builder.OpenComponent<Translate>(40);
        builder.AddComponentParameter(41, "Uid", 3040);
        builder.AddComponentParameter(42, "DefaultValue", "Зателефонуйте на вказаний номер, прослухайте та введіть код");
        // The fin_tel_number payment variable is passed as the format argument, or an empty string
        // when it is absent.
        builder.AddComponentParameter(43, "FormatParam", ClienveldeNix.GetValueFor<string>("fin_tel_number", string.Empty));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenComponent<CallYourselfPhonesDisplayer>(44);
        builder.CloseComponent();

        builder.OpenElement(45, "div");
        builder.AddAttribute(46, "class", "call-card-background call-card-layout width-660");
        builder.AddMarkupContent(47, "<div class=\"call-yourself-phone-image\"></div>");
        builder.OpenElement(48, "p");
        builder.AddAttribute(49, "class", "call-card-text");
        builder.OpenComponent<Translate>(50);
        builder.AddComponentParameter(51, "Uid", 3041);
        builder.AddComponentParameter(52, "DefaultValue", "НАБЕРІТЬ НОМЕР САМОСТІЙНО ПРОСЛУХАЙТЕ КОД");
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(53, "div");
        builder.AddAttribute(54, "class", "service-page-right-section");

        builder.OpenComponent<NumberKeyboard>(55);
        builder.AddComponentParameter(56, "InputMediator", InputMediator);
        builder.CloseComponent();

        builder.OpenElement(57, "div");
        builder.AddAttribute(58, "class", "stack-panel-horizontal page-timer-block");
        builder.OpenElement(59, "p");
        builder.AddAttribute(60, "class", "call-timer-text");
        builder.OpenComponent<Translate>(61);
        builder.AddComponentParameter(62, "Uid", 3042);
        builder.AddComponentParameter(63, "DefaultValue", "Очікуємо код:");
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenComponent<PageTimer>(64);
        // CurrentTimeout comes from the SMSConfirmationTimeout property and defaults to 120
        // seconds; with 120, OnHalfTimePassed shows its popup with 60, and OnTimePassed then runs
        // the recall or SMS logic.
        builder.AddComponentParameter(65, "Timeout", CurrentTimeout);
        builder.AddComponentParameter(66, "OnHalfTimePassed", EventCallback.Factory.Create(this, new Func<Task>(OnHalfTimePassed)));
        builder.AddComponentParameter(67, "OnTimePassed", EventCallback.Factory.Create(this, new Func<Task>(OnTimePassed)));
        // This capture is the only place Timer is set, and OnLoadedAsync, ValidationChanged and
        // OnNext all depend on it.
        builder.AddComponentReferenceCapture(68, value => Timer = (PageTimer)value);
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }
}
