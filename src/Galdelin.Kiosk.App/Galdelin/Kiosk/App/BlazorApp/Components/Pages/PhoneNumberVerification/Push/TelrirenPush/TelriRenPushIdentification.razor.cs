/*
 * Renders the kiosk page that asks the customer to confirm a card top-up in the TelriRen24 app while
 * a circular countdown runs. The page gives its injected TelriRen poller to BasePushPage through the
 * Poller override. It reads the questionnaire flag from the current payment before base
 * initialization runs. CircleTimer owns the countdown and reports expiry through TimeIsEndChanged.
 * That sets TimeIsEnd and re-renders the page, which enables the "choose another method" footer
 * button and shows an advice block under the timer.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Sections;
using Galdelin.Kiosk.CommonExtentions;
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout.Headers;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.PhoneNumberVerification.Push.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.PhoneNumberVerification.Push.Components;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.PhoneNumberVerification.Push.Pollers.Wrappers;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.PhoneNumberVerification.Push.TelrirenPush;

[Route("/PhoneNumberVerification/TelriRenPushIdentification/TelriRenPushIdentification")]
[Microsoft.AspNetCore.Components.Layout(typeof(ServicePageLayout))]
public class TelriRenPushIdentification: BasePushPage
{
    [Inject]
    public TelrirenPushPollerWrapper MessagePoller { get; set; }

    /// <summary>
    /// Gives BasePushPage the TelriRen-specific poller wrapper, so the base page works with whichever
    /// wrapper the derived page injects.
    /// </summary>
    protected override BasePushPollerWrapper Poller => MessagePoller;

    /// <summary>
    /// Starts false and becomes true only through CircleTimer's TimeIsEndChanged callback; it gates
    /// both the fallback button and the advice block.
    /// </summary>
    public bool TimeIsEnd { get; set; } = false;
    public bool IsQuestionnairePush { get; set; } = false;

    protected override async Task OnInitializedAsync()
    {
        var pushTypeStr = ClienveldeNix.PopValueFor<string>("is_questionnaire_push");
        // Only the exact string "1" turns the flag on; a missing value (null) or any other text
        // leaves it false.
        IsQuestionnairePush = pushTypeStr == "1";
        
        await base.OnInitializedAsync();
    }

    protected override void OverrideComponentParams()
    {
        if (!ComponentParams.UseTextHeader)
        {
            ComponentParams.UseTextHeader = false;
            ComponentParams.OnNeedChanges();
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SectionContent>(0);
        // Fills the layout's footer section from this page, so the Back and fallback buttons
        // appear in ServicePageLayout's footer rather than inside the page body.
        builder.AddComponentParameter(1, "SectionId", ServicePageLayout.FooterButtonsSection);
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(footer =>
        {
            footer.OpenComponent<BackButton>(3);
            footer.CloseComponent();
            footer.OpenComponent<MainButton>(4);
            footer.AddComponentParameter(5, "CssClass", "btn-base btn-page-size btn-transparrent-secondary-2-border width-470");
            footer.AddComponentParameter(6, "OnClickAction", EventCallback.Factory.Create(this, ChooseAnotherMethodClick));
            // Disabled while the countdown runs; with TimeIsEnd false the customer cannot switch
            // to another method until the timer reports expiry.
            footer.AddComponentParameter(7, "Disabled", !TimeIsEnd);
            footer.AddComponentParameter(8, "ChildContent", Translated(2726, "ОБРАТИ ІНШИЙ СПОСІБ"));
            footer.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<SectionContent>(9);
        builder.AddComponentParameter(10, "SectionId", ServiceHeader.HeaderTextBlockSection);
        builder.AddComponentParameter(11, "ChildContent", Translated(2727, "ПОПОВНЕННЯ КАРТКИ"));
        builder.CloseComponent();

        builder.OpenComponent<SectionContent>(12);
        builder.AddComponentParameter(13, "SectionId", ServiceHeader.SubHeaderTextBlockSection);
        builder.AddComponentParameter(14, "ChildContent", Translated(2728, "Підтвердження операції"));
        builder.CloseComponent();

        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "service-page-content-wrapper push-container");

        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "stack-panel-vertical");

        builder.OpenElement(19, "div");
        builder.AddAttribute(20, "class", "header-txt");
        // The default text carries HTML-encoded span and bold tags plus a line-break entity, so
        // the markup flag is passed to have Translate render it as markup.
        builder.AddContent(21, Translated(2751,
            "&lt;Span&gt;&lt;b&gt;Відкрийте застосунок TelriRen24&lt;/b&gt; та підтвердіть &#10;операцію поповнення картки&lt;/Span&gt;",
            true));
        builder.CloseElement();

        builder.OpenElement(22, "div");
        builder.OpenComponent<CircleTimer>(23);
        builder.AddComponentParameter(24, "Size", 300);
        builder.AddComponentParameter(25, "DurationSeconds", PushIdentificationTimeout);
        builder.AddComponentParameter(26, "GifUrl", "/static/media/Images/Animations/TelriRen-push-6fps.gif");
        builder.AddComponentParameter(27, "GifStopFrameUrl", "/static/media/Images/Call/OpenAppTelriRenImage.png");
        builder.AddComponentParameter(28, "FillColor", "#003912");
        // TimeIsEnd flows into the timer here, and TimeIsEndChanged below writes the timer's value
        // back, forming a two-way binding pair.
        builder.AddComponentParameter(29, "TimeIsEnd", TimeIsEnd);
        // The callback is created with this component as receiver, so Blazor re-renders the page
        // after it runs. That re-render enables the footer button and adds the expiry block at the
        // end of the tree.
        builder.AddComponentParameter(30, "TimeIsEndChanged", EventCallback.Factory.Create<bool>(this, value =>
        {
            TimeIsEnd = value;
        }));
        builder.AddComponentParameter(31, "TimerMessage", Translated(2730, "Очікуємо Ваше підтвердження"));
        builder.AddComponentParameter(32, "TimerEndMessage", Translated(2731, "Час очікування вийшов"));
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();

        // Shown only after expiry, telling the customer to pick another payment method.
        if (TimeIsEnd)
        {
            builder.OpenElement(33, "div");
            builder.AddAttribute(34, "class", "testimonal-container width-470");
            builder.OpenElement(35, "div");
            builder.AddAttribute(36, "class", "push-identification-testimonial-green-image");
            builder.AddContent(37, Translated(2732, "Для продовження оплати оберіть інший спосіб"));
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Wraps a Translate component for the given uid with fallback text. DefaultValue keeps
    /// sequence 3 whether or not UseMarkupString is emitted, so the renderer's diff matches the
    /// same attribute across calls.
    /// </summary>
    private static RenderFragment Translated(int uid, string defaultValue, bool useMarkupString = false) => builder =>
    {
        builder.OpenComponent<Translate>(0);
        builder.AddComponentParameter(1, "Uid", uid);
        if (useMarkupString)
        {
            builder.AddComponentParameter(2, "UseMarkupString", true);
        }
        builder.AddComponentParameter(3, "DefaultValue", defaultValue);
        builder.CloseComponent();
    };
}
