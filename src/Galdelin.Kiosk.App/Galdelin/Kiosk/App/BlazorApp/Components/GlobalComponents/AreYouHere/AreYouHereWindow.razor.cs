/*
 * Shows the idle prompt as a full-screen overlay with an ad banner, a title, a circular countdown
 * and two buttons, driven by AreYouHereService's OnShow and OnHide events. Visibility lives in an
 * int flag switched with Interlocked, so repeated show or hide calls take effect once. On each
 * show, the title and left-button text are chosen from the current page and payment state. Timeout
 * and both buttons go through AreYouHereService.HideAsync. The component also registers with the
 * JS activity monitor, whose callbacks refresh the activity tracker.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Base.CascadingParameters;
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.MoneyReceive.CashDeskReceive;
using Galdelin.Kiosk.App.BlazorApp.Components.Primitives;
using Galdelin.Kiosk.App.BlazorApp.Components.Primitives.Ads;
using Galdelin.Kiosk.App.BlazorApp.Helpers;
using Galdelin.Kiosk.App.BlazorApp.State.Implementations.AreYouHere;
using Galdelin.Kiosk.App.BlazorApp.State.Implementations.AreYouHere.Data;
using Galdelin.Kiosk.App.BlazorApp.State.Interfaces.UI;
using Galdelin.Kiosk.App.BlazorApp.State.Interfaces.UserActivity;
using Galdelin.Kiosk.Common;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Interfaces.UI;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using Garvifen.BusinessObjects.Ad;
using System.Timers;

namespace Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.AreYouHere;

public class AreYouHereWindow : BaseComponent
{
    /// <summary>
    /// Title key and fallback text that InitNewClientButton restores on every show before the page
    /// check may override them.
    /// </summary>
    private const int DefaultTitleUid = 1706;
    private const string DefaultTitle = "ВИ ЩЕ ТУТ?";

    /// <summary>
    /// 0 means hidden and 1 means shown. It is an int rather than a bool so Interlocked can
    /// compare-and-swap it.
    /// </summary>
    private int _isVisible = 0;

    [Inject] public AreYouHereService AreYouHereService { get; set; }
    [Inject] public IUserActivityTracker ActivityTracker { get; set; }
    [Inject] public IAppUIManager UIManager { get; set; }
    [Inject] public ILogger<AreYouHereWindow> Logger { get; set; }
    [Inject] public IPaymentsReceiver PaymentsReceiver { get; set; }
    [Inject] public IClienveldeNixsContext ClienveldeNixsContext { get; set; }
    public int TitleUid { get; private set; } = DefaultTitleUid;
    public string TitleDefaultValue { get; private set; } = DefaultTitle;
    /// <summary>
    /// Initial left-button key and text; InitNewClientButton overwrites both in every branch on
    /// each show.
    /// </summary>
    public int NewClientUid { get; private set; } = 2187;
    public string NewClientUidDefaultValue { get; private set; } = "Новий клієнт";

    /// <summary>
    /// Cascaded to the popup's children under the name "ComponentParams", with NeedSyncContext
    /// false to match this component's own override.
    /// </summary>
    private ComponentParams ComponentParams = new ComponentParams { NeedSyncContext = false };

    /// <summary>
    /// Recomputed on each show. Besides the texts, it switches to the long-title class, equal-width
    /// buttons and the cancel-payment button class in BuildPopup.
    /// </summary>
    public bool IsCashDeskCancel { get; private set; } = false;

    protected override bool NeedSyncContext => false;

    protected bool IsVisible
    {
        get => _isVisible == 1;
        set => Interlocked.Exchange(ref _isVisible, value ? 1 : 0);
    }

    protected StartTimerWindowArgs StartTimerWindowArgs { get; set; }
    /// <summary>
    /// Falls back to 30 seconds when no show arguments or timeout are present.
    /// </summary>
    protected int CountDownTimerDuration => StartTimerWindowArgs?.Timeout ?? 30;

    protected override void OnInitialized()
    {
        AreYouHereService.OnShow += OnShow;
        AreYouHereService.OnHide += OnHide;
    }


    /// <summary>
    /// The page check wins over payment state. For example, on CashDeskReceivePage with PaidCash
    /// 50, the title asks about continuing payment and the button gets key 3194, not the pay text.
    /// </summary>
    private void InitNewClientButton()
    {
        TitleUid = DefaultTitleUid;
        TitleDefaultValue = DefaultTitle;

        IsCashDeskCancel = UIManager.CurrentPage is CashDeskReceivePage;

        if (IsCashDeskCancel)
        {
            TitleUid = 3193;
            TitleDefaultValue = "ПРОДОВЖИТИ ОПЛАТУ?";

            NewClientUid = 3194;
            NewClientUidDefaultValue = "СКАСУВАТИ ПЛАТІЖ";
        }
        else
        {
            // The pay text needs both DRD state and PaidCash above zero. In DRD state with
            // PaidCash 0, the button falls back to the new-client text.
            if (PaymentsReceiver.State == Garvifen.BusinessObjects.PR.PrState.DRD
                && ClienveldeNixsContext.PaidCash > 0)
            {
                NewClientUid = 2740;
                NewClientUidDefaultValue = "СПЛАТИТИ";
            }
            else
            {
                NewClientUid = 2187;
                NewClientUidDefaultValue = "Новий клієнт";
            }
        }


    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // Registered once; the JS monitor then calls OnUserActivity for user input.
            await InvokeJSVoidSafeAsync("activityMonitor.initialize", DotNetObjectReference.Create(this));
        }
    }

    public override void Dispose()
    {
        AreYouHereService.OnShow -= OnShow;
        AreYouHereService.OnHide -= OnHide;
    }

    public override async ValueTask DisposeAsync()
    {
        await InvokeJSVoidSafeAsync("activityMonitor.stop");
        await base.DisposeAsync();
    }

    public async Task OnShow(StartTimerWindowArgs args)
    {
        // Atomically flips 0 to 1. If the flag was already 1, the second show is ignored and the
        // first show's arguments and texts remain.
        if (Interlocked.CompareExchange(ref _isVisible, 1, 0) == 1)
            return;

        Logger.LogInformation("Відображення вікна 'Ви ще тут?'");

        // Stored before the rerender so CountDownTimerDuration reads the new timeout in the first
        // popup frame.
        StartTimerWindowArgs = args;

        InitNewClientButton();
        // The rerender is requested after the texts are chosen, so the popup never appears with
        // the previous show's labels.
        StateHasChangedOnUi();
    }

    public async Task OnHide(StopTimerWindowArgs args)
    {
        // Atomically flips 1 to 0. A hide while already hidden returns without logging or
        // rerendering.
        if (Interlocked.CompareExchange(ref _isVisible, 0, 1) == 0)
            return;

        IsVisible = false;
        Logger.LogInformation("Закриття вікна 'Ви ще тут?'");

        StateHasChangedOnUi();
    }

    [JSInvokable]
    public Task OnUserActivity()
    {
        // Every activity the JS side reports refreshes the tracker, including while the popup is
        // open.
        ActivityTracker.Refresh();

        return Task.CompletedTask;
    }


    /// <summary>
    /// Timeout only hides the popup; unlike YesClickAsync, it does not call UIManager.StartTimer.
    /// </summary>
    private async Task CountDownTimerTimeout()
    {
        await AreYouHereService.HideAsync();
    }


    private async Task YesClickAsync()
    {
        await AreYouHereService.HideAsync();

        // Called after hiding, so the idle timer restarts only once the popup is closed.
        UIManager.StartTimer();
    }

    private async Task NewClientClickAsync()
    {
        await AreYouHereService.HideAsync();
        // This service call is made for all three left-button variants; only the label and styling
        // differ between them.
        await AreYouHereService.NewClientClickAsync();

    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // While hidden nothing is rendered, so CountDownTimer leaves the tree and is disposed.
        // Each show therefore creates a fresh timer that starts from the full duration.
        if (!IsVisible)
            return;

        builder.OpenComponent<CascadingValue<ComponentParams>>(0);
        builder.AddComponentParameter(1, "Value", ComponentParams);
        builder.AddComponentParameter(2, "Name", "ComponentParams");
        builder.AddAttribute(3, "ChildContent", (RenderFragment)BuildPopup);
        builder.CloseComponent();
    }

    private void BuildPopup(RenderTreeBuilder builder)
    {
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "overlay popup-container popup-container-background popup-container-blur");

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "are-you-here-ad");
        builder.OpenComponent<AdBanner>(8);
        builder.AddComponentParameter(9, "Place", AdPlace.AreYouHere);
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "are-you-here-container");

        builder.OpenElement(12, "h1");
        // A null value makes Blazor omit the class attribute on the h1.
        builder.AddAttribute(13, "class", IsCashDeskCancel ? "are-you-here-title-long" : null);
        builder.OpenComponent<Translate>(14);
        builder.AddComponentParameter(15, "Uid", TitleUid);
        builder.AddComponentParameter(16, "DefaultValue", TitleDefaultValue);
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "are-you-here-circle-container");
        builder.OpenComponent<CountDownTimer>(19);
        // CountDownTimer reads this only in its OnInitialized, which works here because each show
        // mounts a new instance.
        builder.AddComponentParameter(20, "DurationSeconds", CountDownTimerDuration);
        builder.AddComponentParameter(21, "OnTimeout", EventCallback.Factory.Create(this, CountDownTimerTimeout));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(22, "div");
        builder.AddAttribute(23, "class", CssHelper.Combine("are-you-here-buttons-container", new[] { IsCashDeskCancel ? "are-you-here-buttons-equal" : null }));

        builder.OpenComponent<GreenBorderButton>(24);
        builder.AddComponentParameter(25, "CssClass", IsCashDeskCancel ? "btn-cancel-payment" : null);
        builder.AddComponentParameter(26, "OnClickAction", EventCallback.Factory.Create(this, NewClientClickAsync));
        builder.AddAttribute(27, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<Translate>(28);
            content.AddComponentParameter(29, "Uid", NewClientUid);
            content.AddComponentParameter(30, "DefaultValue", NewClientUidDefaultValue);
            content.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<GreenSolidButton>(31);
        builder.AddComponentParameter(32, "OnClickAction", EventCallback.Factory.Create(this, YesClickAsync));
        builder.AddAttribute(33, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<Translate>(34);
            content.AddComponentParameter(35, "Uid", 102);
            content.AddComponentParameter(36, "DefaultValue", "Так");
            content.CloseComponent();
        }));
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseElement();

        builder.OpenComponent<FooterClock>(37);
        builder.AddComponentParameter(38, "CssClass", "foter-clock-popup");
        builder.CloseComponent();

        builder.CloseElement();
    }
}
