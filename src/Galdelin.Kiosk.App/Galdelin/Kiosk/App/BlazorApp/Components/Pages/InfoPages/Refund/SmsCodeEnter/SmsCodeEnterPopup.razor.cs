/*
 * Popup in the payment-cancellation flow where the customer enters a one-time code on a numeric
 * keyboard. It renders inside PopupServicePageLayout, fills the footer, header icon and header
 * text sections, and passes ComponentParams down as a named cascading value. The code input
 * reports completeness into InputComplete, which together with _nextButtonDisabled drives the Next
 * button; Next stores the typed code in RefundContext and calls SendRefundConfirm, which reads
 * the pay id, phone number and code from RefundContext and sends them through RefundPaymentClient.
 * On a non-empty refund result it stores the refunded payments in RefundContext, logs the pay id
 * and loads the summary page.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Base.CascadingParameters;
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.App.BlazorApp.Components.Keyboards;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.InfoPages.Refund.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.PhoneNumberVerification.Components;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout.Popup;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout.Popup.Headers;
using Galdelin.Kiosk.App.BlazorApp.State.Interfaces.Inputs;
using Galdelin.Kiosk.Common;
using Galdelin.Kiosk.Common.Interfaces.ClienveldeNix;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Interfaces.Languages;
using Interfaces.UI;
using MediatR;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Sections;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.DependencyInjection;
using Garvifen.BusinessObjects;
using Galdelin.Kiosk.Integration.Api;
using Galdelin.Kiosk.Processing;
using Garvifen.BusinessObjects.RefundPaymentData;
using static Garvifen.BusinessObjects.RefundPaymentData.RefundConfirmOtpMehtod;
using static Utilities.ValueFormatter;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.InfoPages.Refund.SmsCodeEnter;

public class SmsCodeEnterPopup : BaseRefundPopup<SmsCodeEnterModel>
{
    private const string CssScope = "b-3qj3if45d4";

    [Inject]
    private ILanguageContext LanguageContext { get; set; }

    [Inject]
    public IInputMediator InputMediator { get; set; }

    [Inject]
    public IPaymentsReceiver PaymentsReceiver { get; set; }

    [Inject]
    protected IMediator Mediator { get; set; }

    [Inject]
    public IClienveldeNixsContext ClienveldeNixsContext { get; set; }

    [Inject]
    private IPaymentsApiClient PaymentsApiClient { get; set; }
    
    [Inject]
    public IClienveldeNixFactory ClienveldeNixFactory { get; set; }

    public bool InputComplete { get; set; }
    /// <summary>
    /// Next is enabled only when the code input reports complete and _nextButtonDisabled is false;
    /// either condition alone disables it.
    /// </summary>
    protected bool IsNextButtonDisabled => !InputComplete || _nextButtonDisabled;

    /// <summary>
    /// Assigned by the reference capture in BuildRenderTree once the CodeInput has rendered.
    /// </summary>
    protected CodeInput _input;
    bool _nextButtonDisabled;

    private Task OnNext()
    {
        // The code typed is sent for confirmation; the summary page loads once the server has
        // refunded the payment.
        RefundContext.OtpCode = _input.Text;
        return SendRefundConfirm();
    }

    private Task OnBack()
    {
        // Back reopens the refund phone entry popup through UIManager.
        UIManager.ShowRefundPhoneEnterPopup();
        return Task.CompletedTask;
    }

    protected async Task SendRefundConfirm()
    {
        // If RefundContext refuses another OTP, a message box with text id 2962 is shown and its
        // action closes the dialog window. The method then returns before any request is built or
        // sent.
        if (!RefundContext.CanGenerateOtp())
        {
            UIManager.ShowInfoMessageBoxWithTryTranslate(2962.ToString(), 15, true, false, null, async () =>
            {
                UIManager.CloseDialogWindow();
            }, null, true);
            return;
        }
        // GetRefundConfirmRequest is called inside the lambda, so the request is built from
        // RefundContext when SendRefundRequestAsync invokes it, not when this line runs.
        await SendRefundRequestAsync(() => RefundPaymentClient.RefundPaymentSmsConfirmAsync(GetRefundConfirmRequest()), async result =>
        {
            // A null or empty RefundedPayments both fall through to message 2827; only a list with
            // at least one entry counts as success.
            if (result.RefundedPayments?.Any() == true)
            {
                // All ClienveldeNixFactory.CreateAsync calls start together and are awaited with
                // Task.WhenAll, and results whose Ok is null are dropped. For example, three
                // refunded entries with one failed creation leave two payments in RefundContext.
                RefundContext.RefundedPayments = (await Task.WhenAll(result.RefundedPayments.Select((x) => ClienveldeNixFactory.CreateAsync(x)))).Where(p=>p.Ok!=null).Select(r=>r.Ok).ToList();
                
                // The log line is written only after RefundedPayments has been replaced, and
                // before the summary page is loaded with true.
                Logger.LogInformation($"Платіж #{RefundContext.PayId} відкликано.");
                UIManager.LoadRefundSummaryPage(true);
                
                return;
            }

            UIManager.ShowInfoMessageBoxWithTryTranslate(2827.ToString(), 15, true, false, null, null, null, false);
        },
        result =>
        {
            // The third callback empties the stored OTP code and returns default.
            RefundContext.OtpCode = string.Empty;
            return default;
        });
    }

    /// <summary>
    /// Builds the confirmation request from RefundContext. Only the phone number passes through
    /// ValueFormatter.Trim; the pay id and code are taken as stored.
    /// </summary>
    private RefundSmsConfirmRequest GetRefundConfirmRequest()
         => new()
         {
             PayId = RefundContext.PayId,
             PhoneNumber = Trim(RefundContext.PhoneNumber),
             OtpCode = RefundContext.OtpCode
         };

    public string GetInputLabel()
    {
        // Starts from uid 0 with the SMS prompt as fallback, and a matching case replaces both
        // before LanguageContext.TranslateWithDefault looks up the text. An unmatched value
        // therefore yields the SMS prompt under uid 0.
        var uid = 0;
        var defaultText = "Введіть код з смс:";

        switch (Model.ConfirmOtpMehtod)
        {
            case Call:
                uid = 2959;
                defaultText = "Введіть останні 4 цифри номера що вам телефонує:";
                break;
            case IvrCall:
                uid = 2960;
                defaultText = "Введіть останні 4 цифри номера що вам телефонує або код який надиктовується:";
                break;
            case TelegramCode:
                uid = 2961;
                defaultText = "Введіть код з Galdelin бота в Telegram:";
                break;
        }
        return LanguageContext.TranslateWithDefault(uid, defaultText);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // ComponentParams is cascaded under the name "ComponentParams", so descendants receive it
        // only through a cascading parameter with that exact name.
        builder.OpenComponent<CascadingValue<ComponentParams>>(0);
        builder.AddComponentParameter(1, "Value", ComponentParams);
        builder.AddComponentParameter(2, "Name", "ComponentParams");
        builder.AddAttribute(3, "ChildContent", new RenderFragment(layout =>
        {
            layout.OpenComponent<PopupServicePageLayout>(4);
            layout.AddComponentParameter(5, "OnCloseAction", EventCallback.Factory.Create(this, OnClose));
            layout.AddAttribute(6, "Body", new RenderFragment(body =>
            {
                body.OpenComponent<SectionContent>(7);
                body.AddComponentParameter(8, "SectionId", PopupServicePageLayout.FooterButtonsSection);
                body.AddAttribute(9, "ChildContent", new RenderFragment(footer =>
                {
                    footer.OpenComponent<BackButton>(10);
                    footer.AddComponentParameter(11, "OnClickAction", EventCallback.Factory.Create(this, OnBack));
                    footer.CloseComponent();
                    footer.AddMarkupContent(12, "\n                ");
                    footer.OpenComponent<NextButton>(13);
                    footer.AddComponentParameter(14, "Disabled", IsNextButtonDisabled);
                    footer.AddComponentParameter(15, "OnClickAction", EventCallback.Factory.Create(this, OnNext));
                    footer.CloseComponent();
                }));
                body.CloseComponent();
                body.AddMarkupContent(16, "\n\n            ");

                body.OpenComponent<SectionContent>(17);
                body.AddComponentParameter(18, "SectionId", PopupServiceHeader.HeaderServiceIconSection);
                body.AddAttribute(19, "ChildContent", new RenderFragment(icon =>
                {
                    // This is a raw markup string, so the scope attribute is concatenated into the
                    // tag text by hand rather than added with AddAttribute as on the other
                    // elements.
                    icon.AddMarkupContent(20, "<div class=\"refund-white-icon-image\" " + CssScope + "></div>");
                }));
                body.CloseComponent();
                body.AddMarkupContent(21, "\n\n            ");

                body.OpenComponent<SectionContent>(22);
                body.AddComponentParameter(23, "SectionId", PopupServiceHeader.HeaderTextBlockSection);
                body.AddAttribute(24, "ChildContent", new RenderFragment(header =>
                {
                    header.OpenComponent<Translate>(25);
                    header.AddComponentParameter(26, "Uid", 2954);
                    header.AddComponentParameter(27, "DefaultValue", "ВІДКЛИКАТИ ПЛАТІЖНУ ОПЕРАЦІЮ");
                    header.CloseComponent();
                }));
                body.CloseComponent();
                body.AddMarkupContent(28, "\n\n            ");

                body.OpenElement(29, "div");
                body.AddAttribute(30, "class", "content-block");
                body.AddAttribute(31, CssScope);

                body.OpenElement(32, "div");
                body.AddAttribute(33, "class", "input-label width-610");
                body.AddAttribute(34, CssScope);
                body.OpenElement(35, "span");
                body.AddAttribute(36, "class", "translate-text");
                body.AddAttribute(37, CssScope);
                // The label text is fetched through GetInputLabel on every render.
                body.AddContent(38, GetInputLabel());
                body.CloseElement();
                body.CloseElement();
                body.AddMarkupContent(39, "\n                ");

                body.OpenComponent<CodeInput>(40);
                body.AddComponentParameter(41, "InputMediator", InputMediator);
                body.AddComponentParameter(42, "CssClass", "width-610");
                body.AddComponentParameter(43, "ContainerClass", "width-610");
                body.AddComponentParameter(44, "UseRegexInput", true);
                body.AddComponentParameter(45, "IsComplete", InputComplete);
                // The code input reports completeness here, and the EventCallback re-renders this
                // popup so the Next button's Disabled value follows.
                body.AddComponentParameter(46, "IsCompleteChanged", EventCallback.Factory.Create<bool>(this, value => InputComplete = value));
                body.AddComponentReferenceCapture(47, value => _input = (CodeInput)value);
                body.CloseComponent();
                body.AddMarkupContent(48, "\n                ");

                // The numeric keyboard shares the InputMediator instance with CodeInput and uses
                // the light theme.
                body.OpenComponent<NumberKeyboard>(49);
                body.AddComponentParameter(50, "IsLightTheme", true);
                body.AddComponentParameter(51, "InputMediator", InputMediator);
                body.CloseComponent();

                body.CloseElement();
            }));
            layout.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
