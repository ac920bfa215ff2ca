/*
 * Shows the screen where the customer types the code from the automated voice call and builds its
 * markup by hand with a RenderTreeBuilder. OnLoadedAsync reads the recall setting, decides whether
 * the recall button appears, clears the "use_ivr_code_enter" entry from ClienveldeNix and starts
 * the countdown before handing over to the base page. BuildRenderTree sends the footer buttons and
 * the header texts into layout sections through SectionContent. The CodeInput and the
 * NumberKeyboard share one InputMediator, and the CodeInput and PageTimer are captured into the
 * Code and Timer members that the base page uses.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.App.BlazorApp.Components.Keyboards;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout.Headers;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.PhoneNumberVerification.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.PhoneNumberVerification.Components;
using Galdelin.Kiosk.App.BlazorApp.Components.Primitives.Timers.PageTimers;
using Galdelin.Kiosk.App.BlazorApp.State.Interfaces.Inputs;
using Galdelin.Kiosk.CommonExtentions;
using Galdelin.Kiosk.Data.Enums;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Sections;
using Garvifen.BusinessObjects.Payments;
using System.Threading.Tasks;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.PhoneNumberVerification.IvrCodeEnter
{
    [Layout(typeof(ServicePageLayout))]
    [Route("/PhoneNumberVerification/IvrCodeEnter")]
    public class IvrCodeEnterPage : ClientIdentificationCodeEnterPage
    {
        /// <summary>
        /// Added as an attribute to every element this page renders, so the page's scoped CSS rules
        /// match that markup.
        /// </summary>
        private const string ScopeAttribute = "b-67of7anx57";

        private int _numberOfSMSSendingAttempts;
        private static int? _ivrRecallAmount;
        public override bool UseAutoComplete => true;

        #region Timeout

        /// <summary>
        /// Number of voice calls allowed, including the first one.
        /// </summary>
        protected int IvrRecallAmount
        {
            // Reads the kiosk property and passes 1 as the fallback. A value of 1 shows no recall
            // button, because OnLoadedAsync enables recall only above 1.
            get => KioskPropertyProvider.GetInt(KioskPropertyKeys.IvrRecallAmount, 1);
        }

        #endregion

        /// <summary>
        /// Timer is set by the reference capture in BuildRenderTree, which Blazor assigns only
        /// after a render. Timer.Start() therefore needs the page to have rendered before this
        /// method runs.
        /// </summary>
        protected override Task OnLoadedAsync()
        {
            // Counts the attempts that remain after the first call. For example, a setting of 3
            // gives 2 here and turns AllowRecall on, while the fallback of 1 gives 0 and leaves it
            // off.
            _numberOfSMSSendingAttempts = IvrRecallAmount - 1;
            AllowRecall = IvrRecallAmount > 1;
            // Removes this entry from the payment data each time the page loads, so a later step
            // sees it unset.
            ClienveldeNix.Remove("use_ivr_code_enter");
            Timer.Start();
            return base.OnLoadedAsync();
        }
        /// <summary>
        /// Only forwards to the base page, which CodeInput calls back once the code is fully
        /// entered.
        /// </summary>
        protected override async Task OnInputComplete()
        {
            await base.OnInputComplete();
        }
        /// <summary>
        /// Passes the validation result straight through from the base page.
        /// </summary>
        public override async Task<bool> ValidationFinished(ValidationEventArgs args)
        {
            return await base.ValidationFinished(args);
        }

        /// <summary>
        /// Sequence numbers are fixed per call site so that Blazor's diffing can match frames from
        /// one render to the next. Reusing or reordering them would break that matching.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sends the footer buttons into the layout's footer section instead of rendering them
            // inline. Numbers 3 to 16 are used inside BuildFooterButtons.
            builder.OpenComponent<SectionContent>(0);
            builder.AddComponentParameter(1, "SectionId", ServicePageLayout.FooterButtonsSection);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)BuildFooterButtons);
            builder.CloseComponent();
            builder.AddMarkupContent(17, "\n\n");

            // Header text, translated by Uid, with DefaultValue as the fallback text.
            builder.OpenComponent<SectionContent>(18);
            builder.AddComponentParameter(19, "SectionId", ServiceHeader.HeaderTextBlockSection);
            builder.AddAttribute(20, "ChildContent", (RenderFragment)(header =>
            {
                header.OpenComponent<Translate>(21);
                header.AddComponentParameter(22, "Uid", 2872);
                header.AddComponentParameter(23, "DefaultValue", "ВВЕДІТЬ КОД З ГОЛОСОВОГО ПОВІДОМЛЕННЯ");
                header.CloseComponent();
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(24, "\n\n");

            builder.OpenComponent<SectionContent>(25);
            builder.AddComponentParameter(26, "SectionId", ServiceHeader.SubHeaderTextBlockSection);
            builder.AddAttribute(27, "ChildContent", (RenderFragment)(subHeader =>
            {
                subHeader.OpenComponent<Translate>(28);
                subHeader.AddComponentParameter(29, "Uid", 2873);
                subHeader.AddComponentParameter(30, "DefaultValue", "ведіть номер телефону");
                subHeader.CloseComponent();
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(31, "\n\n\n");

            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "service-page-content-wrapper max-heigth-690");
            builder.AddAttribute(34, ScopeAttribute);

            builder.OpenElement(35, "div");
            builder.AddAttribute(36, "class", "service-page-left-section");
            builder.AddAttribute(37, ScopeAttribute);

            // The input writes its value to the "otp_code_ft" property through the shared
            // InputMediator. When every digit is in, it calls OnInputComplete.
            builder.OpenComponent<CodeInput>(38);
            builder.AddComponentParameter(39, "InputMediator", InputMediator);
            builder.AddComponentParameter(40, "CssClass", "width-660");
            builder.AddComponentParameter(41, "BindToProperty", "otp_code_ft");
            builder.AddComponentParameter(42, "InputComplete", EventCallback.Factory.Create(this, OnInputComplete));
            // Two-way binding. IsCompleteChanged writes the input's completion state back into
            // InputComplete, so the base page can read it.
            builder.AddComponentParameter(43, "IsComplete", InputComplete);
            builder.AddComponentParameter(44, "IsCompleteChanged", EventCallback.Factory.Create<bool>(this, value => { InputComplete = value; }));
            // Keeps a reference to the rendered CodeInput in Code so the base page can use it.
            builder.AddComponentReferenceCapture(45, value => Code = (CodeInput)value);
            builder.CloseComponent();
            builder.AddMarkupContent(46, "\n\n        ");

            builder.OpenElement(47, "div");
            builder.AddAttribute(48, "class", "service-page-left-section-under-input");
            builder.AddAttribute(49, ScopeAttribute);

            builder.OpenElement(50, "div");
            builder.AddAttribute(51, "class", "service-page-left-section-under-input-text");
            builder.AddAttribute(52, ScopeAttribute);
            builder.OpenElement(53, "p");
            builder.AddAttribute(54, ScopeAttribute);
            builder.OpenComponent<Translate>(55);
            builder.AddComponentParameter(56, "Uid", 2874);
            builder.AddComponentParameter(57, "DefaultValue", "Прийміть дзвінок та прослухайте код або введіть останні 4 цифри номеру, з якого ми телефонуємо, наприклад: +38X (XX) XXX 00 00&#x0a;&#x0a;Не отримали дзвінок?&#x0a;Запит на отримання коду в смс буде доступний&#x0a;через 70 секунд");
            // Passes the stored "fin_tel_number" to Translate as its format parameter, or an empty
            // string when that value is missing.
            builder.AddComponentParameter(58, "FormatParam", ClienveldeNix.GetValueFor<string>("fin_tel_number", string.Empty));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(59, "\n\n            ");

            builder.OpenElement(60, "div");
            builder.AddAttribute(61, "class", "call-card-background call-card-layout width-660");
            builder.AddAttribute(62, ScopeAttribute);
            // This raw markup bypasses AddAttribute, so the scope attribute is concatenated into
            // the HTML string by hand.
            builder.AddMarkupContent(63, "<div class=\"do-not-call-image\" " + ScopeAttribute + "></div>\n                ");
            builder.OpenElement(64, "p");
            builder.AddAttribute(65, "class", "call-card-text");
            builder.AddAttribute(66, ScopeAttribute);
            builder.OpenComponent<Translate>(67);
            builder.AddComponentParameter(68, "Uid", 2875);
            builder.AddComponentParameter(69, "DefaultValue", "ВВЕДІТЬ КОД З ГОЛОСОВОГО ПОВІДОМЛЕННЯ");
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(70, "\n    ");

            builder.OpenElement(71, "div");
            builder.AddAttribute(72, "class", "service-page-right-section");
            builder.AddAttribute(73, ScopeAttribute);
            builder.OpenComponent<NumberKeyboard>(74);
            // Uses the same mediator as CodeInput, so key presses on the on-screen pad go into the
            // code field.
            builder.AddComponentParameter(75, "InputMediator", InputMediator);
            builder.CloseComponent();
            builder.AddMarkupContent(76, "\n        ");

            builder.OpenElement(77, "div");
            builder.AddAttribute(78, "class", "stack-panel-horizontal page-timer-block");
            builder.AddAttribute(79, ScopeAttribute);
            builder.OpenElement(80, "p");
            builder.AddAttribute(81, "class", "call-timer-text");
            builder.AddAttribute(82, ScopeAttribute);
            builder.OpenComponent<Translate>(83);
            builder.AddComponentParameter(84, "Uid", 2876);
            builder.AddComponentParameter(85, "DefaultValue", "Очікуйте дзвінок протягом:");
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(86, "\n            ");
            // Counts down from CurrentTimeout and raises the base page's OnHalfTimePassed and
            // OnTimePassed handlers. The captured instance becomes Timer, which OnLoadedAsync
            // starts.
            builder.OpenComponent<PageTimer>(87);
            builder.AddComponentParameter(88, "Timeout", CurrentTimeout);
            builder.AddComponentParameter(89, "OnHalfTimePassed", EventCallback.Factory.Create(this, OnHalfTimePassed));
            builder.AddComponentParameter(90, "OnTimePassed", EventCallback.Factory.Create(this, OnTimePassed));
            builder.AddComponentReferenceCapture(91, value => Timer = (PageTimer)value);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }

        private void BuildFooterButtons(RenderTreeBuilder footer)
        {
            footer.OpenComponent<BackButton>(3);
            footer.AddComponentParameter(4, "OnClickAction", EventCallback.Factory.Create(this, OnBack));
            footer.CloseComponent();
            footer.AddMarkupContent(5, "\n    ");
            footer.OpenComponent<HomeButton>(6);
            // The home button is disabled while the payment context reports the payment as paused.
            footer.AddComponentParameter(7, "Disabled", ClienveldeNixsContext.IsPaymentPaused);
            footer.CloseComponent();

            // The recall button renders only when the setting allows more than one call. It stays
            // disabled until ReCallButtonEnabled becomes true.
            if (AllowRecall)
            {
                footer.OpenComponent<GreenSolidButton>(8);
                footer.AddComponentParameter(9, "CssClass", "font-size-32 btn-next-big-size");
                footer.AddComponentParameter(10, "OnClickAction", EventCallback.Factory.Create(this, Recall));
                footer.AddComponentParameter(11, "Disabled", !ReCallButtonEnabled);
                footer.AddAttribute(12, "ChildContent", (RenderFragment)(content =>
                {
                    content.OpenComponent<Translate>(13);
                    content.AddComponentParameter(14, "Uid", 2640);
                    content.AddComponentParameter(15, "DefaultValue", "ЗАТЕЛЕФОНУВАТИ ЩЕ РАЗ");
                    content.CloseComponent();
                }));
                footer.CloseComponent();
                // Returns early so that the placeholder below is never rendered next to a real
                // recall button.
                return;
            }

            // An empty div with the same size class keeps the footer layout the same when recall
            // is not offered.
            footer.AddMarkupContent(16, "<div class=\"btn-next-big-size\" " + ScopeAttribute + "></div>");
        }
    }
}
