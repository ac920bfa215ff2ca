/*
 * Shows the bank push confirmation page. It fills the layout's footer, header and subheader
 * sections, then places a CircleTimer that counts down PushIdentificationTimeout seconds. The
 * timer's TimeIsEndChanged callback copies the end state into this page's TimeIsEnd. That single
 * flag enables the choose-another-method button and adds the prompt to pick another method. The
 * button runs ChooseAnotherMethodClick from BasePushPage, which uses the injected
 * BankPushPollerWrapper as its poller.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout.Headers;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.PhoneNumberVerification.Push.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.PhoneNumberVerification.Push.Components;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.PhoneNumberVerification.Push.Pollers.Wrappers;
using Galdelin.Kiosk.CommonExtentions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Sections;
using System;
using System.Threading.Tasks;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.PhoneNumberVerification.Push.Bank;

[Microsoft.AspNetCore.Components.Layout(typeof(ServicePageLayout))]
[Route("/PhoneNumberVerification/BankPushIdentification/BankPushIdentification")]
public class BankPushIdentification : BasePushPage
{
    /// <summary>
    /// Added as a valueless attribute to every element this page renders directly.
    /// </summary>
    private const string ScopeAttribute = "b-ye6hppi2iu";
    
    /// <summary>
    /// Stays false until the timer reports its end; nothing shown here sets it back.
    /// </summary>
    public bool TimeIsEnd { get; set; } = false;
    
    /// <summary>
    /// Exposed to the base page through the Poller override, so disposal and the pending-poll check
    /// both use this wrapper.
    /// </summary>
    [Inject]
    public BankPushPollerWrapper MessagePoller { get; set; }
    protected override BasePushPollerWrapper Poller => MessagePoller;

    public bool IsQuestionnairePush { get; set; }

    protected override Task OnInitializedAsync()
    {
        // True only for the exact string "1"; any other value, or none, leaves it false.
        var value = ClienveldeNix.PopValueFor<string>("is_questionnaire_push");
        IsQuestionnairePush = value == "1";

        return base.OnInitializedAsync();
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
        builder.AddComponentParameter(1, "SectionId", ServicePageLayout.FooterButtonsSection);
        // Footer content: the back button and the choose-another-method button, which stays
        // disabled while TimeIsEnd is false.
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(footer =>
        {
            footer.OpenComponent<BackButton>(0);
            footer.CloseComponent();
            footer.OpenComponent<MainButton>(1);
            footer.AddComponentParameter(2, "CssClass", "btn-base btn-page-size btn-transparrent-secondary-2-border width-470");
            footer.AddComponentParameter(3, "OnClickAction", EventCallback.Factory.Create(this, ChooseAnotherMethodClick));
            footer.AddComponentParameter(4, "Disabled", !TimeIsEnd);
            // Nested fragments have their own sequence space, so AddTranslation starts at 0 in
            // each of them.
            footer.AddAttribute(5, "ChildContent", (RenderFragment)(content =>
                AddTranslation(content, 0, 2726, "ОБРАТИ ІНШИЙ СПОСІБ")));
            footer.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<SectionContent>(3);
        builder.AddComponentParameter(4, "SectionId", ServiceHeader.HeaderTextBlockSection);
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(header =>
            AddTranslation(header, 0, 2727, "ПОПОВНЕННЯ КАРТКИ")));
        builder.CloseComponent();

        builder.OpenComponent<SectionContent>(6);
        builder.AddComponentParameter(7, "SectionId", ServiceHeader.SubHeaderTextBlockSection);
        builder.AddAttribute(8, "ChildContent", (RenderFragment)(subHeader =>
            AddTranslation(subHeader, 0, 2728, "Підтвердження операції")));
        builder.CloseComponent();

        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "service-page-content-wrapper push-container");
        builder.AddAttribute(11, ScopeAttribute);

        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "stack-panel-vertical");
        builder.AddAttribute(14, ScopeAttribute);

        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "header-txt");
        builder.AddAttribute(17, ScopeAttribute);
        builder.OpenComponent<Translate>(18);
        builder.AddComponentParameter(19, "Uid", 2807);
        builder.AddComponentParameter(20, "UseMarkupString", true);
        // The default text is HTML-escaped markup and is passed with UseMarkupString set.
        builder.AddComponentParameter(21, "DefaultValue", "&lt;Span&gt;&lt;b&gt;Відкрийте застосунок банку&lt;/b&gt; та підтвердіть &#10;операцію поповнення картки&lt;/Span&gt;");
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(22, "div");
        builder.AddAttribute(23, ScopeAttribute);
        builder.OpenComponent<CircleTimer>(24);
        builder.AddComponentParameter(25, "Size", 300);
        // CircleTimer reads DurationSeconds when it initialises, so the property value at first
        // render sets the countdown. With the default of 120, the clock starts at 02:00.
        builder.AddComponentParameter(26, "DurationSeconds", PushIdentificationTimeout);
        builder.AddComponentParameter(27, "GifUrl", "/static/media/Images/Animations/bank-push.gif");
        builder.AddComponentParameter(28, "GifStopFrameUrl", "/static/media/Images/Call/bank-push.png");
        builder.AddComponentParameter(29, "FillColor", "#003912");
        builder.AddComponentParameter(30, "GifOffset", 17);
        // Two-way binding: the value goes down as a parameter and comes back through
        // TimeIsEndChanged.
        builder.AddComponentParameter(31, "TimeIsEnd", TimeIsEnd);
        // The callback is bound to this page and only stores the value. The footer button and the
        // prompt below read TimeIsEnd when the page renders.
        builder.AddComponentParameter(32, "TimeIsEndChanged", EventCallback.Factory.Create<bool>(this, value => { TimeIsEnd = value; }));
        builder.AddAttribute(33, "TimerMessage", (RenderFragment)(message =>
            AddTranslation(message, 0, 2730, "Очікуємо Ваше підтвердження")));
        builder.AddAttribute(34, "TimerEndMessage", (RenderFragment)(message =>
            AddTranslation(message, 0, 2731, "Час очікування вийшов")));
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();

        // The prompt to pick another method appears only after the timer ends.
        if (TimeIsEnd)
        {
            builder.OpenElement(35, "div");
            builder.AddAttribute(36, "class", "testimonal-container width-470");
            builder.AddAttribute(37, ScopeAttribute);
            builder.OpenElement(38, "div");
            builder.AddAttribute(39, "class", "push-identification-testimonial-green-image");
            builder.AddAttribute(40, ScopeAttribute);
            // Uses sequences 41 to 43, after the 35 to 40 used by this block.
            AddTranslation(builder, 41, 2732, "Для продовження оплати оберіть інший спосіб");
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Uses three consecutive sequence numbers starting at sequence, so callers must leave sequence
    /// + 1 and sequence + 2 free.
    /// </summary>
    private static void AddTranslation(RenderTreeBuilder builder, int sequence, int uid, string defaultValue)
    {
        builder.OpenComponent<Translate>(sequence);
        builder.AddComponentParameter(sequence + 1, "Uid", uid);
        builder.AddComponentParameter(sequence + 2, "DefaultValue", defaultValue);
        builder.CloseComponent();
    }
}
