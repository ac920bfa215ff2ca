/*
 * Base for kiosk pages: injects the shared services, hooks the page into the sync context and the
 * UI manager during initialisation, and signals readiness in two steps. OnAllAsyncReadyAsync runs
 * OnLoadedAsync, then waits for the first render before running OnPageReadyAsync on the renderer.
 * Validation callbacks send failures either to verification or to whichever extra-data entry page
 * or popup the current payment's variables ask for. Disposal unhooks the events, cancels the
 * pending ready wait and cancels PageDisposedToken, which ends SubscribeTo subscriptions.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Base.Consts;
using Galdelin.Kiosk.App.BlazorApp.Context;
using Galdelin.Kiosk.App.BlazorApp.Services.Health;
using Galdelin.Kiosk.App.BlazorApp.Services.Interfaces;
using Galdelin.Kiosk.App.BlazorApp.State.Interfaces.Keyboards;
using Galdelin.Kiosk.App.BlazorApp.State.Interfaces.UI;
using Galdelin.Kiosk.App.PageRouter.PreValidaotors;
using Galdelin.Kiosk.Common.Interfaces;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Common.Interfaces.RequisitesValidation;
using Galdelin.Kiosk.CommonExtentions;
using Galdelin.Kiosk.Controls;
using Galdelin.Kiosk.Controls.Inputs;
using Galdelin.Kiosk.Controls.Inputs.Factory.Data;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Interfaces.UI.Interfaces;
using Interfaces;
using Interfaces.Languages;
using Interfaces.UI;
using MediatR;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Payments;
using Garvifen.BusinessObjects.Validation;
using System.Reactive.Linq;
using Galdelin.Kiosk.App.Extensions;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.Base;

public abstract class PageBase : ConfigPage, IPageNotification
{
    private InputParamData? _inputParamData;

    private IPageParams? _pageParamsBase;

    [Inject]
    public IRouterContext Router { get; set; } = null!;

    [Inject]
    public IClienveldeNixsContext ClienveldeNixsContext { get; set; } = null!;

    [Inject]
    public IInputFactory InputFactory { get; set; } = null!;

    [Inject]
    public IAppUIManager UIManager { get; set; } = null!;

    [Inject]
    public IRequisitesValidator RequisitesValidator { get; set; } = null!;

    [Inject]
    public IMediator Mediator { get; set; } = null!;

    [Inject]
    public ILanguageContext LanguageContext { get; set; } = null!;

    [Inject]
    public IServiceDictionary ServiceDictionary { get; set; } = null!;

    [Inject]
    public IPageRouterPreValidator PagePreValidator { get; set; } = null!;

    [Inject]
    public IUIDispatcher UIDispatcher { get; set; } = null!;

    [Inject]
    public IKeyboardFactory KeyboardFactory { get; set; } = null!;

    [Inject]
    public NavigationManager Nav { get; set; } = null!;

    [Inject]
    public IFrontendWatchdogExtended FrontendWatchdog { get; set; } = null!;

    [Inject]
    public IVerificationManager VerificationManager { get; set; } = null!;

    protected bool IsUnloaded { get; set; }

    protected CancellationToken PageDisposedToken { get; private set; }

    protected virtual string InputName => "AgreementID";

    /// <summary>
    /// Built once per page and cached. Subclasses choose which input config is read by overriding
    /// InputName.
    /// </summary>
    protected InputParamData InputParamData
        => _inputParamData ??= InputFactory?.GetInputConfig(InputName);

    protected virtual IPageParams? PageParamsBase => _pageParamsBase;

    protected Func<Task>? OnBackAction => PageParamsBase?.OnBackAction;

    protected Func<Task>? OnNextAction => PageParamsBase?.OnNextAction;

    /// <summary>
    /// The input pages' Next: the page parameters' own next step when the caller gave one,
    /// otherwise the server-side validation of the payment's requisites, whose result takes the
    /// client on.
    /// </summary>
    public virtual Task OnNext() =>
        OnNextAction is not null ? OnNextAction() : RequisitesValidator.BeginValidateAsync();

    [Parameter]
    public bool IsAgreed { get; set; } = true;

    [Parameter]
    public EventCallback<bool> IsAgreedChanged { get; set; }

    [Parameter]
    public bool NextButtonDisabled { get; set; }

    [Parameter]
    public EventCallback<bool> NextButtonDisabledChanged { get; set; }

    /// <summary>
    /// IsAgreed defaults to true, so the next button starts enabled unless a parent binds false.
    /// </summary>
    protected virtual bool IsNextButtonDisabled => !IsAgreed;

    protected IClienveldeNix? ClienveldeNix => ClienveldeNixsContext.CurrentItem;

    protected IList<Variable> GlobalVariables => ClienveldeNixsContext.GlobalVariables;

    protected bool NeedCloseDialogPopupWindows { get; set; } = true;

    protected bool NeedSkipThisPage { get; set; }

    protected virtual bool ShowPreInfoMessageBox => false;

    public virtual bool UseAreYouHere => true;

    public virtual bool CloseWindowsAllAfterLoad => true;

    public virtual bool UseActivityTrackerAfterStop => false;

    public virtual bool IsPage => true;

    public virtual string WindowKey => "MainWindow";

    /// <summary>
    /// Cancelled in DisposeAsync. Its token is exposed as PageDisposedToken and ends SubscribeTo
    /// subscriptions.
    /// </summary>
    private readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

    /// <summary>
    /// Completed by the first OnAfterRenderAsync and cancelled in Dispose. Continuations run
    /// asynchronously, so the ready work never runs inline inside the render callback.
    /// </summary>
    private readonly TaskCompletionSource _pageLoadedTcs = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);

    public PageBase()
    {
        PageDisposedToken = _cancellationTokenSource.Token;
    }

    #region Page Loaded
    /// <summary>
    /// Closes the dialog window only when all three checks pass. Example: with no page params the
    /// inner test falls to CloseDialogWindowAfterLoad ?? false, which is false, so nothing closes.
    /// OnSetPageParams sets that flag from NeedSyncContext.
    /// </summary>
    protected virtual Task OnLoadedAsync()
    {
        if (NeedCloseDialogPopupWindows)
        {
            if (PageParamsBase?.NeedCloseDialogWindow ?? true)
            {
                if (PageParamsBase?.CloseDialogWindowAfterLoad ?? false)
                {
                    UIManager.CloseDialogWindow();
                }
            }
        }

        return Task.CompletedTask;
    }

    protected virtual void OnLoaded()
    {

    }

    /// <summary>
    /// Handles SyncContext.OnAllAsyncReady. NeedSkipThisPage is checked both before and after the
    /// wait for the first render, because a subclass may set it in OnLoadedAsync or while the wait
    /// is pending. A cancelled wait means the page was disposed first. OnPageReadyAsync runs
    /// through InvokeAsync, and its exceptions are logged, not rethrown.
    /// </summary>
    private async Task OnAllAsyncReadyAsync()
    {
        await OnLoadedAsync();

        if (NeedSkipThisPage) return;

        try
        {
            await _pageLoadedTcs.Task;
        }
        catch (OperationCanceledException)
        {
            return;
        }

        if (NeedSkipThisPage) return;

        await InvokeAsync(async () =>
        {
            try
            {
                await OnPageReadyAsync();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Помилка в OnPageReadyAsync сторінки.");
            }
        });
    }

    /// <summary>
    /// IsFirstVisit is true only when a current payment exists and its preinfo has not been shown;
    /// a null payment gives false. The preinfo box is shown only for pages that override
    /// ShowPreInfoMessageBox.
    /// </summary>
    protected virtual Task OnPageReadyAsync()
    {
        IsFirstVisit = ClienveldeNix?.IsPreinfoShown == false;
        PreInfoShownOnLoad = ShowPreInfoMessageBox && ShowPreInfo();
        return Task.CompletedTask;
    }

    protected bool IsFirstVisit { get; private set; }

    /// <summary>
    /// Shows the current service's pre-info (its "PreInfo" parameter, a text or a translation key)
    /// in an info box, once per payment; true when it was shown.
    /// </summary>
    protected bool ShowPreInfo()
    {
        var payment = ClienveldeNix;
        var text = ServiceDictionary.GetValue<string>("PreInfo", null);

        if (payment == null || payment.IsPreinfoShown || string.IsNullOrWhiteSpace(text))
        {
            return false;
        }

        payment.IsPreinfoShown = true;
        UIManager.ShowInfoMessageBoxWithTryTranslate(text);
        return true;
    }

    protected bool PreInfoShownOnLoad { get; private set; }

    public virtual void OnUnloaded()
    {

    }
    #endregion

    #region Page events
    public virtual Task<bool> OnTimeoutAsync()
    {
        return Task.FromResult(true);
    }

    public virtual Task<bool> OnNewClientAsync()
    {
        return Task.FromResult(true);
    }

    public virtual Task ValidationChanged(ValidationStatus status, ValidationEventArgs args)
    {
        return Task.FromResult(false);
    }

    /// <summary>
    /// A true result from InvokedValidationFinishedAsync means the page handled the outcome itself,
    /// so the UI manager does not load a page from the validation variables.
    /// </summary>
    public virtual async Task<bool> ValidationComplete(ValidationEventArgs args)
    {
        if (await InvokedValidationFinishedAsync(args))
        {
            return true;
        }

        return await UIManager.LoadPageFromValidationVariables();
    }

    /// <summary>
    /// Verification takes priority. Otherwise the finished hook runs with its result ignored, and
    /// the result reports whether an extra-data page or popup was opened.
    /// </summary>
    public virtual async Task<bool> ValidationFailed(ValidationEventArgs args)
    {
        if (await CheckVerificationRequired(args))
        {
            return true;
        }

        await InvokedValidationFinishedAsync(args);

        return await LoadAdditionalInformationEntryPage();
    }

    public virtual Task<bool> ValidationFinished(ValidationEventArgs args)
    {
        return Task.FromResult(false);
    }

    public virtual Task<bool> InvokedValidationFinishedAsync(ValidationEventArgs args)
    {
        return Task.FromResult(false);
    }

    protected void CloseDialogWindow(ValidationEventArgs args)
    {
        if (args.ValidationParameters.DoNotCloseValidationScreen && UIManager.IsValidationWindowVisible)
        {
            UIManager.CloseDialogWindow();
        }
    }

    public virtual Task<bool> PaymentsReceiverStateError()
    {
        return Task.FromResult(false);
    }
    #endregion

    /// <summary>
    /// Order matters. The watchdog and OnPagePreLoaded come before the base render handling,
    /// OnPageLoaded comes after it, and only then is the ready wait released. Components with
    /// IsPage false skip the UI manager calls but still release the wait.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender && IsPage)
        {
            await RegisterWatchdogAsync();
            await UIManager.OnPagePreLoaded(this);
        }

        await base.OnAfterRenderAsync(firstRender);

        if (firstRender && IsPage)
        {
            await UIManager.OnPageLoaded(this);
        }

        if (firstRender)
        {
            _pageLoadedTcs.TrySetResult();
        }
    }


    /// <summary>
    /// Pages that use the sync context get the dialog window closed after load through
    /// OnLoadedAsync.
    /// </summary>
    protected virtual void OnSetPageParams()
    {
        if (PageParamsBase != null)
        {
            PageParamsBase.CloseDialogWindowAfterLoad = NeedSyncContext;
        }
    }

    /// <summary>
    /// The sync context is reset before the handlers are attached, so readiness starts fresh for
    /// this page. Page params are read from the UI manager here, before OnSetPageParams adjusts
    /// them.
    /// </summary>
    protected override void OnInitialized()
    {
        SyncContext.Reset();
        UIDispatcher.SetDispatcher(InvokeAsync, InvokeAsync);
        SyncContext.OnAllSyncReady += OnLoaded;
        SyncContext.OnAllAsyncReady += OnAllAsyncReadyAsync;

        _pageParamsBase = UIManager.PageParams;

        OnSetPageParams();

        if (IsPage)
        {
            UIManager.OnPageInitialized(this);
        }

        base.OnInitialized();
    }

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();

        if (IsPage)
        {
            await UIManager.OnPageInitializedAsync(this);
        }
    }

    protected override void OnParametersSet()
    {
        base.OnParametersSet();
    }

    /// <summary>
    /// Unhooks the sync context events and cancels the ready wait, so OnAllAsyncReadyAsync returns
    /// instead of running page-ready work.
    /// </summary>
    public override void Dispose()
    {
        SyncContext.OnAllSyncReady -= OnLoaded;
        SyncContext.OnAllAsyncReady -= OnAllAsyncReadyAsync;
        _pageLoadedTcs.TrySetCanceled();
        base.Dispose();
    }

    public override ValueTask DisposeAsync()
    {
        _cancellationTokenSource.Cancel();
        _cancellationTokenSource.Dispose();

        return base.DisposeAsync();
    }

    /// <summary>
    /// Checks the current payment's flags in a fixed order, opens the first matching screen and
    /// returns true; false means nothing was opened. The date-of-birth, identification and payer
    /// INN flags are removed after their screen is shown, so the same request does not reopen it.
    /// The passport and full-name flags stay, but stop matching once internal_passport or
    /// payer_first_name is present.
    /// </summary>
    protected async Task<bool> LoadAdditionalInformationEntryPage()
    {
        if (ClienveldeNix.HasVariable("date_of_birth_enter_required"))
        {
            await UIManager.LoadDateOfBirthEnterPage(null, null, true);

            ClienveldeNix.Remove("date_of_birth_enter_required");

            return true;
        }

        if (ClienveldeNix.HasVariable("date_of_birth_recipient_enter_required"))
        {
            await UIManager.LoadDateOfBirthRecipientEnterPage(null, null, true);

            ClienveldeNix.Remove("date_of_birth_recipient_enter_required");

            return true;
        }

        // Skipped when the client is already confirmed. Otherwise a front variable records that
        // identification was requested for an exceeded limit.
        if (ClienveldeNix.HasVariable("client_identification_required") &&
            !ClienveldeNixsContext.IsClientConfirmed)
        {
            UIManager.LoadFinTelVerificationPage(true);

            ClienveldeNix.Remove("client_identification_required");
            ClienveldeNix.Update("IdentificationOfClientWithAnExceededLimit", "1", VariableType.Front);
            return true;
        }

        // Not shown when payer_inn already has a value or when the current page is the IBAN entry
        // page.
        if (ClienveldeNix.HasVariable("payer_inn_enter_required") &&
            !ClienveldeNix.HasNotNullVariable("payer_inn") &&
            UIManager.CurrentPageStr != "BNK/IbanEnterPage")
        {
            await KeyboardFactory.ShowPayerInnKeyboardAsync(this, "payer_inn");

            ClienveldeNix.Remove("payer_inn_enter_required");

            return true;
        }

        if (ClienveldeNix.HasVariable("passport_enter_required") &&
            !ClienveldeNix.HasVariable("internal_passport"))
        {
            UIManager.CloseDialogWindow();
            UIManager.ShowNeedToSharePassportPopup(timeout: 45);
            return true;
        }

        if (ClienveldeNix.HasVariable("need_enter_full_name") &&
            !ClienveldeNix.HasVariable("payer_first_name"))
        {
            UIManager.ShowEnterFullNamePopup();
            return true;
        }


        // The pre-validator checks run last, after all the payment-variable flags.
        if (await PagePreValidator.CheckIfNeedConfirmRecipientFullName())
        {
            return true;
        }

        if (await PagePreValidator.TryLoadIbanTranfersPopups())
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Applies only when the payment carries verification_required and the context allows
    /// verification. The callback defers the finished hook and the flag swap until the verification
    /// flow runs it. verification_required_used records that verification was offered.
    /// </summary>
    protected async Task<bool> CheckVerificationRequired(ValidationEventArgs args)
    {
        if (ClienveldeNix.HasVariable("verification_required") &&
            ClienveldeNixsContext.CanBeVerified)
        {
            if (UIManager.LoadFamilnyjPageIfContains(false))
            {
                return true;
            }

            Func<Task> callback = async () =>
            {
                await InvokedValidationFinishedAsync(args);
                ClienveldeNix.Update("verification_required_used", "1", VariableType.Front);
                ClienveldeNix.Remove("verification_required");
            };

            await VerificationManager.ShowMessageBoxAndLoadStartVerificationPage(callback);

            return true;
        }

        return false;
    }

    protected string? Translate(int uid, string propertyName = "Text", string? defaultValue = null)
    {
        return LanguageContext.Translate(uid, propertyName, defaultValue);
    }

    protected string? TranslateTag(int uid, string? defaultValue = null)
    {
        return LanguageContext.Translate(uid, "Tag", defaultValue);
    }

    protected string? Translate(string uid, string defaultValue)
    {
        return LanguageContext.Translate(uid, defaultValue);
    }

    /// <summary>
    /// Uses the key itself as the default, so an untranslated key is returned unchanged.
    /// </summary>
    protected string TryTranslate(string uid)
    {
        return LanguageContext.Translate(uid, uid);
    }

    /// <summary>
    /// Each value is assigned and then triggers a re-render. The subscription completes when
    /// PageDisposedToken is cancelled.
    /// </summary>
    protected void SubscribeTo<T>(IObservable<T> observable, Action<T> assign)
    {
        observable.TakeUntil(PageDisposedToken.AsObservable()).Subscribe(value =>
        {
            assign(value);
            InvokeOnUiAsync(StateHasChanged);
        });
    }

    /// <summary>
    /// The window is registered under WindowKey and unregistered when Token is cancelled.
    /// </summary>
    private async Task RegisterWatchdogAsync()
    {
        if (!IsPage)
        {
            return;
        }

        await FrontendWatchdog.RegisterWindowAsync(WindowKey, JS);
        Token.Register(async () =>
        {
            await FrontendWatchdog.UnregisterWindowAsync(WindowKey);
        });
    }
}
