/*
 * Asks the customer what to do with the change when the inserted banknote is worth more than the
 * current payments can still accept. OnInitializedAsync holds the banknote, computes RestSum and
 * looks up a mobile and a card change service. These fields then drive both the rendered buttons
 * and the handlers. Each button either opens a follow-up popup, adds the mobile service as the
 * change target, or returns the banknote. OnTimeout adds the mobile service if one exists, and a
 * one-shot PaymentAllowed handler then finalizes payment; otherwise the banknote is returned.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons;
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons.Change;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout.Popup;
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Primitives.Timers.TimerButton;
using Galdelin.Kiosk.App.BlazorApp.Providers.Interfaces;
using Galdelin.Kiosk.App.PageRouter.PreValidaotors;
using Galdelin.Kiosk.Common;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.CommonExtentions.Format;
using Galdelin.Kiosk.Processing;
using Interfaces;
using Interfaces.UI;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Sections;
using Microsoft.Extensions.Logging;


namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.Change.ChangeServiceSelection;

public class ChangeServiceSelectionPopup : PopupBase<ChangeServiceSelectionModel>
{
    /// <summary>
    /// Guards PaymentsReceiver_PaymentAllowed so that it acts only once per subscription. It is
    /// volatile because the event can be raised off the render thread.
    /// </summary>
    private volatile bool _paymentsReceiver_PaymentAllowedCalled;
    /// <summary>
    /// Set once in OnInitializedAsync. Decides whether the second button adds the mobile service
    /// directly or returns the banknote, and which texts that button shows.
    /// </summary>
    private bool _isMoblieChange;
    /// <summary>
    /// Change owed, in the same units as the denomination and MaxPossibleCash. It is rendered as
    /// money in the popup and passed to the mobile service lookup.
    /// </summary>
    protected decimal RestSum;
    [Inject]
    public required IPaymentsReceiver PaymentsReceiver { get; set; }

    [Inject]
    public required IClienveldeNixsContext ClienveldeNixsContext { get; set; }

    [Inject]
    public required IPageRouterPreValidator PagePreValidator { get; set; }
    [Inject]
    public required IPaymentFinalizer PaymentFinalizer { get; set; }

    [Inject]
    public required IServiceDictionary ServiceDictionary { get; set; }

    [Inject]
    public required IClienveldeNixFactory ClienveldeNixFactory { get; set; }

    public IClienveldeNix? ClienveldeNix { get; set; }

    /// <summary>
    /// Popup timeout in whole seconds, used by the countdown button. The cast truncates, so a 45.9
    /// s timeout gives 45. A null Model gives 30.
    /// </summary>
    private int TimeoutValue => (int?)Model?.Timeout.TotalSeconds ?? 30;
    /// <summary>
    /// Remaining countdown time, written back by the TimerNavButton through
    /// CurrentTimeSpanValueChanged. It feeds the seconds shown on the mobile change button.
    /// </summary>
    protected TimeSpan CurrentTimeSpanValue { get; set; }
    protected IClienveldeNix? MobileService { get; set; }
    protected IClienveldeNix? CashToCardService { get; set; }

    /// <summary>
    /// Runs the whole setup in order: hold the bill, pick ClienveldeNix, compute RestSum, then
    /// resolve the services. RestSum must exist before the mobile lookup, and both services must
    /// exist before _isMoblieChange.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        PaymentsReceiver.HoldBillInfinite();
        // CurrentItem is used only when its UseMaxWithoutClientConfirmation is true. A null
        // context, a null item or a false flag all fall back to LastItem.
        ClienveldeNix = (ClienveldeNixsContext?.CurrentItem?.UseMaxWithoutClientConfirmation ?? false) ?
                        ClienveldeNixsContext?.CurrentItem :
                        ClienveldeNixsContext?.LastItem;

        // With no reported denomination this is 0, so RestSum comes out as minus MaxPossibleCash.
        var denomination = PaymentsReceiver.CurrentDenomination.GetValueOrDefault();

        // Example: a 200 banknote with MaxPossibleCash 153.50 gives RestSum 46.50.
        RestSum = denomination - ClienveldeNixsContext!.MaxPossibleCash;

        MobileService = await ClienveldeNixsContext.AdditionalMobileServiceAsync(RestSum);
        CashToCardService = await GetDefaultCashToCardAdditionalService();
        // The mobile service qualifies only if it can take the whole change and its minimum is
        // strictly below it. With RestSum 46.50, limits of max 5000 and min 1 qualify. A minimum
        // of 46.50 or more does not.
        _isMoblieChange = MobileService is not null && MobileService.MaxPossibleCash >= RestSum && MobileService.MinRequiredCash < RestSum; 

        Logger.LogInformation("Відображено вікно вибору рештию" +
            $" Сума решти: {RestSum:N2}₴," +
            $" Банкнота: {denomination}.");

        await base.OnInitializedAsync();
    }

    /// <summary>
    /// Resolves the dictionary's default cash-to-card service into an IClienveldeNix through the
    /// factory and returns the factory result's Ok value. When the dictionary has no such service,
    /// it returns null.
    /// </summary>
    private async Task<IClienveldeNix> GetDefaultCashToCardAdditionalService(CancellationToken token = default)
    {
        var serviceEntity = await ServiceDictionary.GetDefaultCashToCardAdditionalServiceAsync();

        if(serviceEntity is not null)
        {
            var service = await ClienveldeNixFactory.CreateAsync(serviceEntity.Id, token);
            return service.Ok;
        }

        return null!;
    }

    private Task Close()
    {
        UIManager.CloseDialogWindow(true);

        return Task.CompletedTask;
    }


    /// <summary>
    /// Footer back-button handler. It hands the held banknote back and closes the dialog, without
    /// adding any change service.
    /// </summary>
    private Task OnReturnLastBill()
    {
        Logger.LogInformation("Обрано повернення купюри. Купюру буде повернуто.");

        PaymentsReceiver.Validator!.ReturnBill();

        UIManager.CloseDialogWindow(true);

        return Task.CompletedTask;
    }

    public Task Timeout()
    {
        return Task.CompletedTask;
    }
    /// <summary>
    /// On timeout, any available mobile service is added, even when _isMoblieChange is false. The
    /// flag is reset and the handler subscribed before AddChangeServiceAsync, so a PaymentAllowed
    /// raised while that call runs is still caught.
    /// </summary>
    public override async Task OnTimeout()
    {
        Logger.LogInformation("Вихід по таймауту.");
        if(MobileService is not null)
        {

            Logger.LogInformation("Додано сервіс для решти: {0}", MobileService);

            _paymentsReceiver_PaymentAllowedCalled = false;
            PaymentsReceiver.PaymentAllowed += PaymentsReceiver_PaymentAllowed;

            // The false argument differs from the true passed by OnAddToFirstPhoneClick, so
            // timeout and the explicit tap add the service in different modes.
            await ClienveldeNixsContext.AddChangeServiceAsync(MobileService, false);
        }
        else
        {
            Logger.LogInformation("Повернення банкноти");

            PaymentsReceiver.Validator!.ReturnBill();
        }

        await base.OnTimeout();
    }

    /// <summary>
    /// Finalizes payment after a timeout-driven mobile change. The flag check plus unsubscribe
    /// ensure that repeated or concurrent PaymentAllowed events start finalization only once.
    /// </summary>
    private void PaymentsReceiver_PaymentAllowed(object? sender, EventArgs e)
    {
        if (_paymentsReceiver_PaymentAllowedCalled is true)
        {
            return;
        }

        _paymentsReceiver_PaymentAllowedCalled = true;

        PaymentsReceiver.PaymentAllowed -= PaymentsReceiver_PaymentAllowed;

        UIManager.ShowValidationWindow();

        // Finalization runs on a thread-pool task and is not awaited, so the event handler returns
        // immediately while the validation window is shown.
        _ = Task.Run(async () =>
        {
            Logger.LogInformation("Закрииття платежів із сторінки решти (вихід по таймауту із зарахуванням на мобільний).");

            await PaymentFinalizer.CompleteReceiveAndLoadFinalPageAsync(false);
        });
    }

    /// <summary>
    /// Second button handler. With a qualifying mobile service it adds that service with the true
    /// flag. Otherwise it falls through to WithoutChangeChoise, which returns the banknote and
    /// closes.
    /// </summary>
    private async Task OnAddToFirstPhoneClick()
    {
        if (_isMoblieChange)
        {
        
            await ClienveldeNixsContext.AddChangeServiceAsync(MobileService!, true);
            
        }
        else
        {
            await WithoutChangeChoise();
        }
    }



    /// <summary>
    /// This handler and the two below open follow-up selection popups with a fixed 45-second
    /// timeout. They do not close this dialog themselves.
    /// </summary>
    private async Task OnSelectMobileChange()
    {
        UIManager.ShowSelectMobileServicePopup(45);
    }

    private async Task OnSelectCashToCardChange()
    {
        UIManager.ShowSelectCreditCardServicePopup(45);
    }

    private async Task OnSelectCharityChange()
    {
        UIManager.ShowAlternativeChangePopup(45);
    }

    /// <summary>
    /// Returns the held banknote and then closes through OnClose, rather than the UIManager call
    /// used by OnReturnLastBill.
    /// </summary>
    private async Task WithoutChangeChoise()
    {
        Logger.LogInformation("Вибрано внесу без решти. Купюру буде повернуто.");

        PaymentsReceiver.Validator!.ReturnBill();

        await OnClose();
    }

    /// <summary>
    /// Wraps the popup in PopupServicePageLayout with its header and close button hidden. BuildBody
    /// is passed as the layout's Body fragment.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "w-100-percent h-100-percent");
        builder.OpenComponent<PopupServicePageLayout>(2);
        builder.AddComponentParameter(3, "ShowHeader", false);
        builder.AddComponentParameter(4, "ShowCloseButton", false);
        builder.AddAttribute(5, "Body", (RenderFragment)BuildBody);
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// Sequence numbers are fixed constants per builder method, which Blazor needs for diffing.
    /// Each nested RenderFragment lambda starts its own sequence at 0.
    /// </summary>
    private void BuildBody(RenderTreeBuilder builder)
    {
        // Sends BuildFooterButtons into the layout's FooterButtonsSection outlet rather than
        // rendering it inline here.
        builder.OpenComponent<SectionContent>(0);
        builder.AddComponentParameter(1, "SectionId", PopupServicePageLayout.FooterButtonsSection);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)BuildFooterButtons);
        builder.CloseComponent();

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "content-container");

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "base-logo-image testimonial-rest-image");
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "testimonial-rest-container");

        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "truncate rest-label");
        builder.OpenComponent<Translate>(11);
        builder.AddComponentParameter(12, "CssClass", "rest-txt");
        builder.AddComponentParameter(13, "Uid", 2287);
        builder.AddComponentParameter(14, "DefaultValue", "РЕШТА СКЛАДАЄ:");
        builder.CloseComponent();
        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "rest-sum-container");
        builder.OpenElement(17, "span");
        builder.AddAttribute(18, "class", "rest-sum");
        // Shows RestSum formatted with C2. The currency text follows as a separate Translate
        // component.
        builder.AddContent(19, ToStringHelper.ToMoneyString(RestSum, "C2"));
        builder.CloseElement();
        builder.OpenComponent<Translate>(20);
        builder.AddComponentParameter(21, "CssClass", "rest-curr");
        builder.AddComponentParameter(22, "Uid", -1);
        builder.AddComponentParameter(23, "DefaultValue", "грн");
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenComponent<Translate>(24);
        builder.AddComponentParameter(25, "CssClass", "truncate rest-message");
        builder.AddComponentParameter(26, "Uid", 2289);
        builder.AddComponentParameter(27, "DefaultValue", "Оберіть послугу для зарахування решти");
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(28, "div");
        builder.AddAttribute(29, "class", "change-btns-container");

        builder.OpenComponent<ChangeButton>(30);
        builder.AddComponentParameter(31, "OnClickAction", EventCallback.Factory.Create(this, OnSelectMobileChange));
        builder.AddAttribute(32, "ChildContent", (RenderFragment)(content => BuildHeader(content, 1661)));
        builder.AddAttribute(33, "HeaderContent", (RenderFragment)(header =>
            header.AddMarkupContent(0, "<div class=\"content-change-btn\"><div class=\"mobile-footer-img\"></div></div>")));
        builder.CloseComponent();

        builder.OpenComponent<ChangeButton>(34);
        builder.AddComponentParameter(35, "CssClass", "secondary-2-card");
        builder.AddComponentParameter(36, "OnClickAction", EventCallback.Factory.Create(this, OnAddToFirstPhoneClick));
        // The header text key switches between 2282 and 2285 with _isMoblieChange, matching the
        // branch in OnAddToFirstPhoneClick.
        builder.AddAttribute(37, "HeaderContent", (RenderFragment)(header => BuildHeader(header, _isMoblieChange ? 2282 : 2285)));
        builder.AddAttribute(38, "ChildContent", (RenderFragment)BuildMobileChangeContent);
        builder.CloseComponent();

        builder.OpenComponent<ChangeButton>(39);
        builder.AddComponentParameter(40, "OnClickAction", EventCallback.Factory.Create(this, OnSelectCashToCardChange));
        builder.AddAttribute(41, "ChildContent", (RenderFragment)(content => BuildHeader(content, 2265)));
        builder.AddAttribute(42, "HeaderContent", (RenderFragment)(header =>
            header.AddMarkupContent(0, "<div class=\"content-change-btn\"><div class=\"card-footer-img\"></div></div>")));
        builder.CloseComponent();

        builder.OpenComponent<ChangeButton>(43);
        builder.AddComponentParameter(44, "OnClickAction", EventCallback.Factory.Create(this, OnSelectCharityChange));
        builder.AddAttribute(45, "HeaderContent", (RenderFragment)(header => BuildHeader(header, 2281)));
        // Unlike the mobile and card buttons, the charity button puts the text in HeaderContent
        // and the image in ChildContent.
        builder.AddAttribute(46, "ChildContent", (RenderFragment)(content =>
            content.AddMarkupContent(0, "<div class=\"content-change-btn\"><div class=\"charity-foter-img\"></div></div>")));
        builder.CloseComponent();

        builder.CloseElement();

        builder.OpenComponent<StartVerificationLongButton>(47);
        builder.AddComponentParameter(48, "CssClass", "verification-btn");
        builder.CloseComponent();

        builder.CloseElement();
    }

    /// <summary>
    /// Builds the back button, which returns the bill, and the auto-starting countdown button, both
    /// placed in the layout footer.
    /// </summary>
    private void BuildFooterButtons(RenderTreeBuilder builder)
    {
        builder.OpenComponent<BackButton>(0);
        builder.AddComponentParameter(1, "OnClickAction", EventCallback.Factory.Create(this, OnReturnLastBill));
        builder.AddComponentParameter(2, "CssClass", "test");
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<Translate>(0);
            content.AddComponentParameter(1, "Uid", 1656);
            content.AddComponentParameter(2, "DefaultValue", "ПОВЕРНУТИ ОСТАННЮ БАНКНОТУ");
            content.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenElement(4, "div");
        builder.OpenComponent<TimerNavButton>(5);
        builder.AddComponentParameter(6, "Timeout", TimeoutValue);
        builder.AddComponentParameter(7, "ContainerCssClass", "nav-btn");
        builder.AddComponentParameter(8, "AutoStart", true);
        builder.AddComponentParameter(9, "OnTimePassed", EventCallback.Factory.Create(this, Timeout));
        builder.AddComponentParameter(10, "CurrentTimeSpanValue", CurrentTimeSpanValue);
        // Because the callback is created with this as receiver, each tick updates
        // CurrentTimeSpanValue and re-renders this component. That refresh keeps the seconds in
        // BuildMobileChangeContent current.
        builder.AddComponentParameter(11, "CurrentTimeSpanValueChanged",
            EventCallback.Factory.Create<TimeSpan>(this, value => CurrentTimeSpanValue = value));
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// Content of the second button. With a qualifying mobile service it shows the service's
    /// DisplayData and a countdown text. Otherwise it shows a countdown text with a different key
    /// plus a footer message.
    /// </summary>
    private void BuildMobileChangeContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "content-change-btn");

        if (_isMoblieChange)
        {
            builder.OpenComponent<Translate>(2);
            builder.AddComponentParameter(3, "CssClass", "content-txt");
            builder.AddComponentParameter(4, "Message", MobileService?.DisplayData);
            builder.CloseComponent();
            builder.OpenComponent<Translate>(5);
            builder.AddComponentParameter(6, "CssClass", "content-footer-text");
            builder.AddComponentParameter(7, "Uid", 2283);
            // Passes TotalSeconds as a double, so a fractional remaining time is formatted as such
            // by Translate.
            builder.AddComponentParameter(8, "FormatParam", CurrentTimeSpanValue.TotalSeconds);
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<Translate>(9);
            builder.AddComponentParameter(10, "CssClass", "content-txt");
            builder.AddComponentParameter(11, "Uid", 2284);
            builder.AddComponentParameter(12, "FormatParam", CurrentTimeSpanValue.TotalSeconds);
            builder.CloseComponent();
            builder.OpenComponent<Translate>(13);
            builder.AddComponentParameter(14, "CssClass", "content-footer-text");
            builder.AddComponentParameter(15, "Uid", 2286);
            builder.CloseComponent();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Shared header markup: a header-container div holding one Translate looked up only by uid,
    /// with no default text.
    /// </summary>
    private static void BuildHeader(RenderTreeBuilder builder, int uid)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "header-container");
        builder.OpenComponent<Translate>(2);
        builder.AddComponentParameter(3, "Uid", uid);
        builder.CloseComponent();
        builder.CloseElement();
    }
}
