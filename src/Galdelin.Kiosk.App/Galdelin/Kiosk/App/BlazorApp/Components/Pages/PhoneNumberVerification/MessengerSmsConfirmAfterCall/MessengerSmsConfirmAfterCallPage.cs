using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Sections;
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.App.BlazorApp.Components.Keyboards;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout.Headers;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.PhoneNumberVerification.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.PhoneNumberVerification.Components;
using Galdelin.Kiosk.App.BlazorApp.Components.Primitives.Timers.PageTimers;
using Galdelin.Kiosk.CommonExtentions;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.PhoneNumberVerification.MessengerSmsConfirmAfterCall
{
    [Microsoft.AspNetCore.Components.Layout(typeof(ServicePageLayout))]
    [Route("/PhoneNumberVerification/MessengerSmsConfirmAfterCall")]
    public class MessengerSmsConfirmAfterCallPage : ClientIdentificationCodeEnterPage
    {
        private const string CssScope = "b-a9g0w00nj8";

        protected override bool RestartRecallTimerAfterValidation => true;

        protected override Task OnLoadedAsync()
        {
            ClienveldeNix.Remove("use_telegram_code_enter");
        
Timer.Start();
            return base.OnLoadedAsync();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SectionContent>(0);
            builder.AddComponentParameter(1, "SectionId", ServicePageLayout.FooterButtonsSection);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(footer =>
            {
                footer.OpenComponent<BackButton>(3);
                footer.AddComponentParameter(4, "OnClickAction", EventCallback.Factory.Create(this, OnBack));
                footer.CloseComponent();
                footer.AddMarkupContent(5, "\n    ");
                footer.OpenComponent<HomeButton>(6);
                footer.AddComponentParameter(7, "Disabled", ClienveldeNixsContext.IsPaymentPaused);
                footer.CloseComponent();
                if (UseAutoComplete)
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
                }
                else
                {
                    footer.OpenComponent<NextButton>(16);
                    footer.AddComponentParameter(17, "CssClass", "btn-next-big-size");
                    footer.AddComponentParameter(18, "Disabled", IsNextButtonDisabled);
                    footer.AddComponentParameter(19, "OnClickAction", EventCallback.Factory.Create(this, OnNext));
                    footer.CloseComponent();
                }
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(20, "\n\n");

            builder.OpenComponent<SectionContent>(21);
            builder.AddComponentParameter(22, "SectionId", ServiceHeader.HeaderTextBlockSection);
            builder.AddAttribute(23, "ChildContent", (RenderFragment)(header =>
            {
                header.OpenComponent<Translate>(24);
                header.AddComponentParameter(25, "Uid", 2880);
                header.AddComponentParameter(26, "DefaultValue", "ВВЕДІТЬ КОД З TELEGRAM");
                header.CloseComponent();
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(27, "\n\n");

            builder.OpenComponent<SectionContent>(28);
            builder.AddComponentParameter(29, "SectionId", ServiceHeader.SubHeaderTextBlockSection);
            builder.AddAttribute(30, "ChildContent", (RenderFragment)(subHeader =>
            {
                subHeader.OpenComponent<Translate>(31);
                subHeader.AddComponentParameter(32, "Uid", 2881);
                subHeader.AddComponentParameter(33, "DefaultValue", "Підтвердження платіжної операції");
                subHeader.CloseComponent();
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(34, "\n\n");

            builder.OpenElement(35, "div");
            builder.AddAttribute(36, "class", "service-page-content-wrapper max-heigth-690");
            builder.AddAttribute(37, CssScope);

            builder.OpenElement(38, "div");
            builder.AddAttribute(39, "class", "service-page-left-section");
            builder.AddAttribute(40, CssScope);

            builder.OpenComponent<CodeInput>(41);
            builder.AddComponentParameter(42, "InputMediator", InputMediator);
            builder.AddComponentParameter(43, "CssClass", "width-660");
            builder.AddComponentParameter(44, "BindToProperty", "otp_code_ft");
            builder.AddComponentParameter(45, "InputComplete", EventCallback.Factory.Create(this, OnInputComplete));
            builder.AddComponentParameter(46, "IsComplete", InputComplete);
            builder.AddComponentParameter(47, "IsCompleteChanged", EventCallback.Factory.Create<bool>(this, value => { InputComplete = value; }));
            builder.AddComponentReferenceCapture(48, component => Code = (CodeInput)component);
            builder.CloseComponent();
            builder.AddMarkupContent(49, "\n\n        ");

            builder.OpenElement(50, "div");
            builder.AddAttribute(51, "class", "service-page-left-section-under-input");
            builder.AddAttribute(52, CssScope);

            builder.OpenElement(53, "div");
            builder.AddAttribute(54, "class", "service-page-left-section-under-input-text");
            builder.AddAttribute(55, CssScope);
            builder.OpenElement(56, "p");
            builder.AddAttribute(57, CssScope);
            builder.OpenComponent<Translate>(58);
            builder.AddComponentParameter(59, "Uid", 2882);
            builder.AddComponentParameter(60, "DefaultValue", "Введіть код з Telegram який зареєстровано на номер: \\n{0}");
            builder.AddComponentParameter(61, "FormatParam", ClienveldeNix.GetValueFor<string>("fin_tel_number", string.Empty));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(62, "\n\n            ");

            builder.OpenElement(63, "div");
            builder.AddAttribute(64, "class", "call-card-background call-card-layout stack-panel-horizontal width-660");
            builder.AddAttribute(65, CssScope);
            builder.AddMarkupContent(66, "<div class=\"telegram-phone-image\" b-a9g0w00nj8></div>\n                ");
            builder.OpenElement(67, "p");
            builder.AddAttribute(68, "class", "call-card-text");
            builder.AddAttribute(69, CssScope);
            builder.OpenComponent<Translate>(70);
            builder.AddComponentParameter(71, "Uid", 2887);
            builder.AddComponentParameter(72, "DefaultValue", "Код відправлено\\nповідомленням\\nу Telegram");
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            if (!UseAutoComplete)
            {
                builder.OpenElement(73, "div");
                builder.AddAttribute(74, "class", "width-600 stack-panel-vertical recall-block");
                builder.AddAttribute(75, CssScope);

                builder.OpenElement(76, "div");
                builder.AddAttribute(77, "class", "testimonial-secondary-0-call-image");
                builder.AddAttribute(78, CssScope);

                builder.OpenElement(79, "div");
                builder.AddAttribute(80, "class", "stack-panel-horizontal page-timer-block-big");
                builder.AddAttribute(81, CssScope);
                builder.OpenElement(82, "p");
                builder.AddAttribute(83, "class", "call-timer-text");
                builder.AddAttribute(84, CssScope);
                builder.OpenComponent<Translate>(85);
                builder.AddComponentParameter(86, "Uid", 2885);
                builder.AddComponentParameter(87, "DefaultValue", "Очікуйте код в Telegram:");
                builder.CloseComponent();
                builder.CloseElement();
                builder.AddMarkupContent(88, "\n                            ");
                builder.OpenComponent<PageTimer>(89);
                builder.AddComponentParameter(90, "Timeout", CurrentTimeout);
                builder.AddComponentParameter(91, "OnHalfTimePassed", EventCallback.Factory.Create(this, OnHalfTimePassed));
                builder.AddComponentParameter(92, "OnTimePassed", EventCallback.Factory.Create(this, OnTimePassed));
                builder.AddComponentReferenceCapture(93, component => Timer = (PageTimer)component);
                builder.CloseComponent();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(94, "\n\n                    ");

                builder.OpenComponent<GreenSolidButton>(95);
                builder.AddComponentParameter(96, "CssClass", "font-size-32 width-600");
                builder.AddComponentParameter(97, "OnClickAction", EventCallback.Factory.Create(this, Recall));
                builder.AddComponentParameter(98, "Disabled", !ReCallButtonEnabled);
                builder.AddAttribute(99, "ChildContent", (RenderFragment)(content =>
                {
                    content.OpenComponent<Translate>(100);
                    content.AddComponentParameter(101, "Uid", 2640);
                    content.AddComponentParameter(102, "DefaultValue", "ЗАТЕЛЕФОНУВАТИ ЩЕ РАЗ");
                    content.CloseComponent();
                }));
                builder.CloseComponent();
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(103, "\n    ");

            builder.OpenElement(104, "div");
            builder.AddAttribute(105, "class", "service-page-right-section");
            builder.AddAttribute(106, CssScope);
            builder.OpenComponent<NumberKeyboard>(107);
            builder.AddComponentParameter(108, "InputMediator", InputMediator);
            builder.CloseComponent();

            if (UseAutoComplete)
            {
                builder.OpenElement(109, "div");
                builder.AddAttribute(110, "class", "stack-panel-horizontal page-timer-block");
                builder.AddAttribute(111, CssScope);
                builder.OpenElement(112, "p");
                builder.AddAttribute(113, "class", "call-timer-text");
                builder.AddAttribute(114, CssScope);
                builder.OpenComponent<Translate>(115);
                builder.AddComponentParameter(116, "Uid", 2885);
                builder.AddComponentParameter(117, "DefaultValue", "Очікуйте код в Telegram:");
                builder.CloseComponent();
                builder.CloseElement();
                builder.AddMarkupContent(118, "\n                ");
                builder.OpenComponent<PageTimer>(119);
                builder.AddComponentParameter(120, "Timeout", CurrentTimeout);
                builder.AddComponentParameter(121, "OnHalfTimePassed", EventCallback.Factory.Create(this, OnHalfTimePassed));
                builder.AddComponentParameter(122, "OnTimePassed", EventCallback.Factory.Create(this, OnTimePassed));
                builder.AddComponentReferenceCapture(123, component => Timer = (PageTimer)component);
                builder.CloseComponent();
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
