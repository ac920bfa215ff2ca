/*
 * Builds the personal-account entry page for a utility payment in code rather than markup. Footer
 * buttons and a translated title are pushed into the layout's footer and header sections. The body
 * holds a masked input on the left, and a number keypad with the offer agreement on the right. The
 * input reports completion into InputComplete and the agreement panel writes IsAgreed. Both values
 * feed IsNextButtonDisabled, which is read on every render. Pressing Next passes requisites
 * validation to the pre-validator's phone-number check as a callback.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.IconRegex;
using Galdelin.Kiosk.App.BlazorApp.Components.Keyboards;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout.Headers;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Communal.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Panels.Agreement;
using Galdelin.Kiosk.App.BlazorApp.Components.Primitives.Ads;
using Galdelin.Kiosk.App.BlazorApp.State.Interfaces.Inputs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Sections;
using Garvifen.BusinessObjects.Ad;
using Garvifen.BusinessObjects.CommunalProperties;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.Communal.AccountEnter;

[Layout(typeof(ServicePageLayout))]
[Route("/Communal/CommunalAccountEnter")]
public class CommunalAccountEnter : BaseCommunal
{
    /// <summary>
    /// Blazor CSS isolation scope, added as a valueless attribute to every element below so the
    /// page's scoped styles match them; any new element needs it too.
    /// </summary>
    private const string CssScope = "b-r6n8pwrwod";

    protected override bool ShowPreInfoMessageBox => true;

    [Inject] public IInputMediator InputMediator { get; set; }
    /// <summary>
    /// Set by the reference capture in BuildRenderTree, so it stays null until the first render has
    /// finished.
    /// </summary>
    protected Components.Inputs.RegexInputs.RegexInput Input { get; set; }
    /// <summary>
    /// Changed only by the input's IsCompleteChanged callback, so it starts false and the Next
    /// button stays disabled until the input reports a complete value.
    /// </summary>
    public bool InputComplete { get; set; }

    /// <summary>
    /// Кнопка "Далее" активна только при согласии с офертой
    /// и полностью введённом счёте.
    /// </summary>
    protected override bool IsNextButtonDisabled => !IsAgreed || !InputComplete;

    public async Task OnNext()
    {
        // BeginValidate is not called here: it runs only if and when CheckIfNeedEnterPhoneNumber
        // invokes the callback. The lambda has no await, so it completes synchronously.
        await PagePreValidator.CheckIfNeedEnterPhoneNumber(async () => { RequisitesValidator.BeginValidate(); });
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // SectionContent renders its child content into the layout's footer section instead of in
        // place. Sequence numbers are fixed literals so diffing stays stable between renders.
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
            // Read at render time. The IsAgreed and InputComplete callbacks are created with this
            // component as receiver, so invoking them re-renders the page and refreshes this
            // value.
            footer.AddComponentParameter(10, "Disabled", IsNextButtonDisabled);
            footer.AddComponentParameter(11, "OnClickAction", EventCallback.Factory.Create(this, OnNext));
            footer.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<SectionContent>(13);
        builder.AddComponentParameter(14, "SectionId", ServiceHeader.HeaderTextBlockSection);
        builder.AddAttribute(15, "ChildContent", (RenderFragment)(header =>
        {
            header.OpenComponent<Translate>(16);
            header.AddComponentParameter(17, "Uid", 2676);
            header.AddComponentParameter(18, "DefaultValue", "НОМЕР ОСОБОВОГО РАХУНКУ");
            header.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "service-page-content-wrapper max-heigth-690");
        builder.AddAttribute(22, CssScope);

        builder.OpenElement(23, "div");
        builder.AddAttribute(24, "class", "service-page-left-section");
        builder.AddAttribute(25, CssScope);

        builder.OpenComponent<IconRegexInput>(26);
        // When InputParamData is null, every mask parameter becomes null and the icon falls back
        // to the enum default.
        builder.AddComponentParameter(27, "FullMask", InputParamData?.FullMask);
        builder.AddComponentParameter(28, "CompleteMask", InputParamData?.CompleteMask);
        builder.AddComponentParameter(29, "ProcessMask", InputParamData?.ProcessMask);
        builder.AddComponentParameter(30, "MaxChars", InputParamData?.MaxChars);
        builder.AddComponentParameter(31, "DisplayPattern", InputParamData?.DisplayPattern);
        builder.AddComponentParameter(32, "InputIcon", InputParamData?.InputIcon ?? default(InputIcon));
        builder.AddComponentParameter(33, "InputMediator", InputMediator);
        builder.AddComponentParameter(34, "BindToProperty", "acc_number");
        builder.AddComponentParameter(35, "EnableHorizontalAutoscroll", false);
        builder.AddComponentParameter(36, "ContainerClass", "width-660 min-height-100");
        builder.AddComponentParameter(37, "CssClass", "");
        builder.AddComponentParameter(38, "IsComplete", InputComplete);
        builder.AddComponentParameter(39, "IsCompleteChanged", EventCallback.Factory.Create<bool>(this, value => InputComplete = value));
        // The cast relies on the component at sequence 26 being an IconRegexInput, which is stored
        // through the RegexInput-typed property.
        builder.AddComponentReferenceCapture(40, component => Input = (IconRegexInput)component);
        builder.CloseComponent();

        builder.OpenElement(42, "div");
        builder.AddAttribute(43, "class", "service-page-left-section-under-input width-660");
        builder.AddAttribute(44, CssScope);

        builder.OpenElement(45, "div");
        builder.AddAttribute(46, "class", "service-page-left-section-under-input-text");
        builder.AddAttribute(47, CssScope);
        builder.OpenElement(48, "p");
        builder.AddAttribute(49, CssScope);
        builder.OpenComponent<Translate>(50);
        builder.AddComponentParameter(51, "Uid", 2677);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenComponent<AdBanner>(53);
        builder.AddComponentParameter(54, "Place", AdPlace.ServicePageBottom);
        builder.AddComponentParameter(55, "CssClass", "ad-banner-bottom");
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(57, "div");
        builder.AddAttribute(58, "class", "service-page-right-section");
        builder.AddAttribute(59, CssScope);

        // Receives the same InputMediator instance as the input above; that shared instance is the
        // only link between keypad and input here.
        builder.OpenComponent<NumberKeyboard>(60);
        builder.AddComponentParameter(61, "InputMediator", InputMediator);
        builder.CloseComponent();

        builder.OpenComponent<AgreementSmall>(63);
        builder.AddComponentParameter(64, "CssClass", "background-transparent");
        builder.AddComponentParameter(65, "IsAgreed", IsAgreed);
        // Same pattern as IsCompleteChanged: the panel writes IsAgreed back, and the re-render
        // re-evaluates the Next button.
        builder.AddComponentParameter(66, "IsAgreedChanged", EventCallback.Factory.Create<bool>(this, value => IsAgreed = value));
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseElement();
    }
}
