/*
 * Renders the e-ID QR popup inside PopupServicePageLayout. SectionContent blocks fill the layout's
 * footer, header icon, header text and sub-header slots, while the body shows a card with the QR
 * code and a countdown beside a three-step instruction panel. State and handlers come from
 * DiiaBase: QR supplies the code value, NeedRefreshQr swaps the code for a refresh button wired to
 * RefreshQrAsync, and the TimerControl runs for DiiaQrTimeoutInSeconds before calling
 * OnTimerPassed. The close action and the Back button both call OnClose.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout.Popup;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout.Popup.Headers;
using Galdelin.Kiosk.App.BlazorApp.Components.Primitives.QRCode;
using Galdelin.Kiosk.App.BlazorApp.Components.Primitives.Timers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Sections;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.Verification.Diia.DiiaQr;

public class DiiaQrPopup : DiiaBase<DiiaQrModel>
{
    /// <summary>
    /// Scoped-CSS attribute added to every element built here. The markup literals below embed the
    /// same attribute by hand, so any change must be made in both places or those elements lose
    /// their styles.
    /// </summary>
    private const string CssScope = "b-ncvv6v51l8";

    /// <summary>
    /// Hand-written render tree. Each sequence number marks a fixed place in the code, and Blazor's
    /// diff uses it to match frames between renders. The numbers must stay constant literals that
    /// rise in source order; gaps between them are harmless.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PopupServicePageLayout>(0);
        builder.AddComponentParameter(1, "OnCloseAction", EventCallback.Factory.Create(this, OnClose));
        // The layout renders the Body fragment. The SectionContent blocks inside it move their
        // content into the named sections rather than rendering in place.
        builder.AddAttribute(2, "Body", (RenderFragment)(body =>
        {
            body.OpenComponent<SectionContent>(3);
            body.AddComponentParameter(4, "SectionId", PopupServicePageLayout.FooterButtonsSection);
            body.AddAttribute(5, "ChildContent", (RenderFragment)(footer =>
            {
                footer.OpenComponent<BackButton>(6);
                footer.AddComponentParameter(7, "OnClickAction", EventCallback.Factory.Create(this, OnClose));
                footer.CloseComponent();
            }));
            body.CloseComponent();

            body.OpenComponent<SectionContent>(9);
            body.AddComponentParameter(10, "SectionId", PopupServiceHeader.HeaderServiceIconSection);
            body.AddAttribute(11, "ChildContent", (RenderFragment)(icon =>
            {
                icon.AddMarkupContent(12, "<div class=\"diia-big-logo-image\" b-ncvv6v51l8></div>");
            }));
            body.CloseComponent();

            body.OpenComponent<SectionContent>(14);
            body.AddComponentParameter(15, "SectionId", PopupServiceHeader.HeaderTextBlockSection);
            body.AddAttribute(16, "ChildContent", (RenderFragment)(header =>
            {
                header.OpenComponent<Translate>(17);
                header.AddComponentParameter(18, "Uid", 2771);
                header.AddComponentParameter(19, "DefaultValue", "СКАНУЙТЕ QR-КОД");
                header.CloseComponent();
            }));
            body.CloseComponent();

            body.OpenComponent<SectionContent>(21);
            body.AddComponentParameter(22, "SectionId", PopupServiceHeader.SubHeaderTextBlockSection);
            body.AddAttribute(23, "ChildContent", (RenderFragment)(subHeader =>
            {
                subHeader.OpenComponent<Translate>(24);
                subHeader.AddComponentParameter(25, "Uid", 2772);
                subHeader.AddComponentParameter(26, "DefaultValue", "Застосунок Дія");
                subHeader.CloseComponent();
            }));
            body.CloseComponent();

            // Horizontal row holding two children: the QR card and, after the card closes, the
            // instruction panel. The last CloseElement of the body closes it.
            body.OpenElement(28, "div");
            body.AddAttribute(29, "class", "stack-panel-horizontal content-block");
            body.AddAttribute(30, CssScope);

            body.OpenElement(31, "div");
            body.AddAttribute(32, "class", "card-block");
            body.AddAttribute(33, CssScope);

            body.OpenComponent<Translate>(34);
            body.AddComponentParameter(35, "CssClass", "qr-header");
            body.AddComponentParameter(36, "Uid", 2773);
            body.AddComponentParameter(37, "DefaultValue", "Відскануйте за допомогою\\nЗастосунку Дія");
            body.CloseComponent();

            body.OpenElement(39, "div");
            body.AddAttribute(40, "class", "content");
            body.AddAttribute(41, CssScope);
            // Only one branch renders per pass. The button and the QR use different sequence
            // numbers, so toggling NeedRefreshQr makes the diff drop one subtree and build the
            // other instead of patching it.
            if (NeedRefreshQr)
            {
                body.OpenComponent<GreenSolidButton>(42);
                // The refresh button takes the QR code's place inside the same content div, so the
                // card keeps its layout while the code is hidden.
                body.AddComponentParameter(43, "OnClickAction", EventCallback.Factory.Create(this, RefreshQrAsync));
                body.AddAttribute(44, "ChildContent", (RenderFragment)(button =>
                {
                    button.OpenComponent<Translate>(45);
                    button.AddComponentParameter(46, "Uid", 2928);
                    button.AddComponentParameter(47, "DefaultValue", "Оновити QR код");
                    button.CloseComponent();
                }));
                body.CloseComponent();
            }
            else
            {
                body.OpenElement(48, "div");
                body.AddAttribute(49, "class", "diia-qr");
                body.AddAttribute(50, CssScope);
                body.OpenComponent<QrCode>(51);
                // LightColor and DarkColor are passed as CSS var() expressions rather than fixed
                // colors, so the popup theme decides them.
                body.AddComponentParameter(52, "Value", QR);
                body.AddComponentParameter(53, "LightColor", "var(--popup-qr-background-color)");
                body.AddComponentParameter(54, "DarkColor", "var(--popup-qr-color)");
                body.CloseComponent();
                body.CloseElement();
            }
            body.CloseElement();

            body.OpenElement(56, "div");
            body.AddAttribute(57, "class", "qr-footer");
            body.AddAttribute(58, CssScope);

            body.OpenElement(59, "div");
            body.AddAttribute(60, "class", "stack-panel-horizontal timer-layout bold");
            body.AddAttribute(61, CssScope);
            body.OpenComponent<Translate>(62);
            body.AddComponentParameter(63, "Uid", 2774);
            body.AddComponentParameter(64, "DefaultValue", "• Очікуємо підпис");
            body.CloseComponent();
            // The countdown starts by itself when first rendered and reports through OnTimePassed
            // once DiiaQrTimeoutInSeconds has elapsed. It sits outside the NeedRefreshQr branch,
            // so swapping the QR for the button neither removes nor recreates it.
            body.OpenComponent<TimerControl>(66);
            body.AddComponentParameter(67, "AutoStart", true);
            body.AddComponentParameter(68, "OnTimePassed", EventCallback.Factory.Create(this, OnTimerPassed));
            body.AddComponentParameter(69, "Timeout", DiiaQrTimeoutInSeconds);
            // Blazor fills component references after a render, so Timer is null until the first
            // render has completed and any earlier use sees null.
            body.AddComponentReferenceCapture(70, value => Timer = (TimerControl)value);
            body.CloseComponent();
            body.CloseElement();

            body.OpenComponent<Translate>(72);
            body.AddComponentParameter(73, "Uid", 2775);
            body.AddComponentParameter(74, "DefaultValue", "• Сторінка завантажиться автоматично");
            body.CloseComponent();
            body.CloseElement();
            body.CloseElement();

            // Instruction panel shown beside the card: three numbered rows (scan, continue in the
            // app, stay at the screen) separated by line dividers. The numbers and dividers are
            // static markup, while the row texts go through Translate.
            body.OpenElement(76, "div");
            body.AddAttribute(77, "class", "testimonial-diia-image");
            body.AddAttribute(78, CssScope);

            body.OpenElement(79, "div");
            body.AddAttribute(80, "class", "testimonal-container");
            body.AddAttribute(81, CssScope);

            body.OpenElement(82, "div");
            body.AddAttribute(83, "class", "stack-panel-vertical testimonial-row");
            body.AddAttribute(84, CssScope);
            body.AddMarkupContent(85, "<div class=\"number-green\" b-ncvv6v51l8><span b-ncvv6v51l8>1</span></div>");
            body.OpenComponent<Translate>(86);
            body.AddComponentParameter(87, "Uid", 2776);
            body.AddComponentParameter(88, "DefaultValue", "Відскануйте цей QR код за допомогою Застосунку Дія у вашому смартфоні.");
            body.CloseComponent();
            body.CloseElement();

            body.AddMarkupContent(89, "<div class=\"line\" b-ncvv6v51l8></div>");

            body.OpenElement(90, "div");
            body.AddAttribute(91, "class", "stack-panel-vertical testimonial-row");
            body.AddAttribute(92, CssScope);
            body.AddMarkupContent(93, "<div class=\"number-green\" b-ncvv6v51l8><span b-ncvv6v51l8>2</span></div>");
            body.OpenElement(94, "div");
            body.AddAttribute(95, "class", "stack-panel-horizontal diia");
            body.AddAttribute(96, CssScope);
            body.OpenElement(97, "div");
            body.AddAttribute(98, "class", "row-2");
            body.AddAttribute(99, CssScope);
            body.OpenComponent<Translate>(100);
            body.AddComponentParameter(101, "Uid", 2777);
            body.AddComponentParameter(102, "DefaultValue", "Продовжіть у Застосунку.");
            body.CloseComponent();
            body.CloseElement();
            body.AddMarkupContent(103, "<div class=\"diia-big-logo-image\" b-ncvv6v51l8></div>");
            body.CloseElement();
            body.CloseElement();

            body.AddMarkupContent(104, "<div class=\"line\" b-ncvv6v51l8></div>");

            body.OpenElement(105, "div");
            body.AddAttribute(106, "class", "stack-panel-vertical testimonial-row");
            body.AddAttribute(107, CssScope);
            body.AddMarkupContent(108, "<div class=\"number-green\" b-ncvv6v51l8><span b-ncvv6v51l8>3</span></div>");
            body.OpenComponent<Translate>(109);
            body.AddComponentParameter(110, "Uid", 2778);
            body.AddComponentParameter(111, "DefaultValue", "Залишайтесь біля екрану, після опрацювання запиту сторінка увімкнеться автоматично.");
            body.CloseComponent();
            body.CloseElement();

            // These three closes end the testimonal-container, the testimonial-diia-image panel
            // and the outer content-block row, in that order.
            body.CloseElement();
            body.CloseElement();
            body.CloseElement();
        }));
        builder.CloseComponent();
    }
}
