/*
 * Shows a popup with a QR code that opens a Telegram bot for the customer's identification, along
 * with numbered instructions and a countdown. The QR value is built once during initialization. It
 * comes either from a value stored on the current payment or from the configured bot URL formatted
 * with the client's CNS id. After the first render, the dialog-level timer in UIManager and the
 * visible TimerControl are started; the TimerControl reference exists only after rendering has
 * captured it. Closing through the header or the Back button closes the dialog window, and
 * disposal releases the injected poller before the base popup.
 */
using System.Threading.Tasks;
using MediatR;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Sections;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.CommonExtentions;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Interfaces.Providers;
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout.Popup;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout.Popup.Headers;
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.PhoneNumberVerification.Pollers.Wrappers;
using Galdelin.Kiosk.App.BlazorApp.Components.Primitives.QRCode;
using Galdelin.Kiosk.App.BlazorApp.Components.Primitives.Timers;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.PhoneNumberVerification.Popups.TelegramQr;

/// <summary>
/// Carries no data of its own; it only types the popup through BasePopupModel.
/// </summary>
public class TelegramQrModel : BasePopupModel
{
}

public class TelegramQrPopup : PopupBase<TelegramQrModel>
{
    [Inject]
    protected TelegamQrPollerWrapper Poller { get; set; }
    
    [Inject]
    protected IMediator Mediator { get; set; }

    [Inject]
    protected IClienveldeNixsContext ClienveldeNixsContext { get; set; }
    
    /// <summary>
    /// Reads CurrentItem on every access, so it reflects the payment that is current at the moment
    /// of the call.
    /// </summary>
    protected IClienveldeNix ClienveldeNix => ClienveldeNixsContext.CurrentItem;
    
    /// <summary>
    /// Assigned by the component reference capture in the render tree, so it stays null until the
    /// first render has completed.
    /// </summary>
    protected TimerControl Timer { get; set; }
    
    protected string QR { get; private set; }

    /// <summary>
    /// Read from kiosk properties on each access, falling back to 70 seconds. The same value drives
    /// the visible timer, and the dialog timer gets it plus ten.
    /// </summary>
    public int TelegramPopUpQrTimeout => KioskPropertyProvider.GetInt(KioskPropertyKeys.TelegramPopUpQrTimeout,70);

    /// <summary>
    /// A composite format string whose {0} placeholder receives the client's CNS id in MakeQR.
    /// </summary>
    public string TelegramBotCnsConfirmQrUrl =>
        KioskPropertyProvider.GetString(KioskPropertyKeys.TelegramBotCnsConfirmQrUrl,
            "https://t.me/example_kiosk_bot?start=cnsId={0}");
    
    [Inject]
    public IKioskPropertyProvider KioskPropertyProvider { get; set; }
    
    protected override void OnInitialized()
    {
        MakeQR();
        
        base.OnInitialized();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // The dialog timer gets ten seconds more than the on-screen countdown; with the
            // default of 70 it runs for 80 seconds, so the visible timer reaches zero first.
            UIManager.StartTimer(TelegramPopUpQrTimeout + 10);
            // Starting here rather than in OnInitialized is needed because Timer is only set by
            // the reference capture once the first render is done; earlier it would be null.
            Timer.Start();
        }
        await base.OnAfterRenderAsync(firstRender);
    }
    
    public override async ValueTask DisposeAsync()
    {
        if (Poller != null)
        {
            // The poller is released before the base popup's own disposal.
            await Poller.DisposeAsync();
        }
        
        await base.DisposeAsync();
    }

    private void MakeQR()
    {
        try
        {
            // A value stored on the payment under telegram_qr_cns_confirm takes priority. Only
            // when it is null is the configured URL formatted with ClientCnsId, which replaces its
            // {0} placeholder.
            QR = ClienveldeNix.PopValueFor<string>("telegram_qr_cns_confirm") ??
                 string.Format(TelegramBotCnsConfirmQrUrl, ClienveldeNixsContext.ClientCnsId);
        }
        catch { }
    }
    
    protected Task OnClose()
    {
        // Closes the dialog with true; both the layout's close action and the Back button route
        // here.
        UIManager.CloseDialogWindow(true);
        
        return Task.CompletedTask;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PopupServicePageLayout>(0);
        builder.AddComponentParameter(1, "OnCloseAction", EventCallback.Factory.Create(this, OnClose));
        builder.AddComponentParameter(2, "Body", (RenderFragment)(body =>
        {
            body.OpenComponent<SectionContent>(3);
            body.AddComponentParameter(4, "SectionId", PopupServicePageLayout.FooterButtonsSection);
            body.AddComponentParameter(5, "ChildContent", (RenderFragment)(footer =>
            {
                footer.OpenComponent<BackButton>(6);
                footer.AddComponentParameter(7, "OnClickAction", EventCallback.Factory.Create(this, OnClose));
                footer.CloseComponent();
            }));
            body.CloseComponent();

            body.OpenComponent<SectionContent>(8);
            body.AddComponentParameter(9, "SectionId", PopupServiceHeader.HeaderServiceIconSection);
            body.AddComponentParameter(10, "ChildContent", (RenderFragment)(icon =>
                icon.AddMarkupContent(11, "<div class=\"telegram-big-blue-logo-image\"></div>")));
            body.CloseComponent();

            body.OpenComponent<SectionContent>(12);
            body.AddComponentParameter(13, "SectionId", PopupServiceHeader.HeaderTextBlockSection);
            body.AddComponentParameter(14, "ChildContent", Translated(2916, "СКАНУЙТЕ QR-КОД"));
            body.CloseComponent();

            body.OpenComponent<SectionContent>(15);
            body.AddComponentParameter(16, "SectionId", PopupServiceHeader.SubHeaderTextBlockSection);
            body.AddComponentParameter(17, "ChildContent", Translated(2890, "Ідентифікація через додаток Telegram"));
            body.CloseComponent();

            body.OpenElement(18, "div");
            body.AddAttribute(19, "class", "stack-panel-horizontal card-block");

            body.OpenElement(20, "div");
            body.AddAttribute(21, "class", "column-1");

            body.OpenElement(22, "div");
            body.AddAttribute(23, "class", "stack-panel-horizontal qr-descript-row ");
            body.AddMarkupContent(24, "<div class=\"number\"><span>1</span></div>");
            body.OpenElement(25, "p");
            body.AddAttribute(26, "class", "bold");
            body.AddContent(27, Translated(3082, "Відскануйте QR код за допомогою камери вашого смартфону."));
            body.CloseElement();
            body.CloseElement();

            body.OpenElement(28, "div");
            body.AddAttribute(29, "class", "content");
            body.OpenElement(30, "div");
            body.AddAttribute(31, "class", "teleram-qr");
            body.OpenComponent<QrCode>(32);
            // QR is computed once in OnInitialized, so re-renders show the same code.
            body.AddComponentParameter(33, "Value", QR);
            body.AddComponentParameter(34, "LightColor", "var(--popup-qr-background-color)");
            body.AddComponentParameter(35, "DarkColor", "var(--popup-qr-color)");
            body.CloseComponent();
            body.CloseElement();
            body.CloseElement();

            body.OpenElement(36, "div");
            body.AddAttribute(37, "class", "stack-panel-horizontal timer-layout bold");
            body.AddContent(38, Translated(2895, "• Очікуємо ідентифікацію"));
            body.OpenComponent<TimerControl>(39);
            body.AddComponentParameter(40, "Timeout", TelegramPopUpQrTimeout);
            // Captures the TimerControl instance into Timer, which OnAfterRenderAsync needs on the
            // first render to start it.
            body.AddComponentReferenceCapture(41, value => Timer = (TimerControl)value);
            body.CloseComponent();
            body.CloseElement();

            body.CloseElement();

            body.OpenElement(42, "div");
            body.AddAttribute(43, "class", "stack-panel-vertical card-content");

            body.OpenElement(44, "div");
            body.AddAttribute(45, "class", "stack-panel-horizontal qr-descript-row ");
            body.AddMarkupContent(46, "<div class=\"number\"><span>2</span></div>");
            body.OpenElement(47, "p");
            body.AddContent(48, Translated(3083, "Підтвердіть передачу номеру телефону."));
            body.CloseElement();
            body.CloseElement();

            body.OpenElement(49, "div");
            body.AddAttribute(50, "class", "its-fast-block");
            body.AddContent(51, Translated(3084, "Це швидко! Всього 30 секунд"));
            body.CloseElement();

            body.AddMarkupContent(52,
                "<div class=\"stack-panel-horizontal steps\"><div class=\"base-logo-image telegram-qr-step-1-image\"></div>\n" +
                "                    <div class=\"base-logo-image telegram-qr-step-2-image\"></div>\n" +
                "                    <div class=\"base-logo-image telegram-qr-step-3-image\"></div></div>\n\n" +
                "                <div class=\"line\"></div>");

            body.OpenElement(53, "div");
            body.AddAttribute(54, "class", "stack-panel-horizontal qr-descript-row ");
            body.AddMarkupContent(55, "<div class=\"number\"><span>3</span></div>");
            body.OpenElement(56, "p");
            body.AddContent(57, Translated(3085, "На наступній сторінці терміналу введіть код отриманий в Telegram"));
            body.CloseElement();
            body.CloseElement();

            body.CloseElement();

            body.CloseElement();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Builds a Translate component from a uid and default text as a reusable fragment for the
    /// render tree.
    /// </summary>
    private static RenderFragment Translated(int uid, string defaultValue) => builder =>
    {
        builder.OpenComponent<Translate>(0);
        builder.AddComponentParameter(1, "Uid", uid);
        builder.AddComponentParameter(2, "DefaultValue", defaultValue);
        builder.CloseComponent();
    };
}
