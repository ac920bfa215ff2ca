/*
 * Shows the kiosk's main service screen and keeps it in step with the client services context.
 * OnInitialized subscribes to that context's observable streams of groups, paged services, the
 * top, big, universal and army assistance services, and the current button. Each new value is
 * copied into a field and a re-render is requested on the UI thread, and Dispose releases these
 * subscriptions. Group, back, next and main menu clicks only change the context's display state,
 * and the new values then arrive through the same streams. Service clicks record where the choice
 * came from and send a LoadService request through MediatR, while a read card can open a payment
 * found by its number.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout.Main;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Primitives;
using Galdelin.Kiosk.App.BlazorApp.Helpers;
using Galdelin.Kiosk.App.BlazorApp.Services.Interfaces;
using Galdelin.Kiosk.App.MediatR;
using Galdelin.Kiosk.Common.Consts;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Common.Interfaces.Theme;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Interfaces.Providers;
using Interfaces;
using Interfaces.UI;
using Interfaces.Statistic;
using Microsoft.AspNetCore.Components;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.Main.Services;

[Route("/")]
[Layout(typeof(BaseLayout))]
public partial class ServicesPage : CardReaderPage
{
    #region Injectables

    [Inject] public IPaymentsReceiverNavigationService NavigationService { get; set; }

    [Inject] public IClienveldeNixsContext PaymentsContext { get; set; }
    
    [Inject] public IClientServicesContext ClientServicesContext { get; set; }
    
    [Inject] public IKioskInfoProvider KioskInfoProvider { get; set; }

    [Inject] public IPageThemeService PageThemeService { get; set; }

    [Inject] public IStatisticAccounter StatisticAccounter { get; set; }
    #endregion

    #region Local variables
    /// <summary>
    /// These fields are set only by the subscriptions in OnInitialized and stay null until the
    /// matching stream emits.
    /// </summary>
    private List<GroupInfo>? _groups;
    private List<IClientService>? _services;
    private IClientService? _fistTopService;
    private IClientService? _secondTopService;
    private IClientService? _mainBigService;
    private IClientService? _currentButton;
    private IClientService? _universalService;
    private IClientService? _armyAssistanceService;
    
    /// <summary>
    /// These handles are created in OnInitialized and released in Dispose, where the null checks
    /// cover a Dispose that runs before initialization.
    /// </summary>
    private IDisposable _groupsSubscription;
    private IDisposable _servicesSubscription;
    private IDisposable _fistTopServiceSubscription;
    private IDisposable _secondTopSubscription;
    private IDisposable _mainBttonSubscription;
    private IDisposable _universalServiceSubscription;
    private IDisposable _armyAssistanceServiceSubscription;
    private IDisposable _currentButtonSubscription;

    public override bool UseAreYouHere => false; 
    public override bool UseActivityTrackerAfterStop => true;
    
    protected bool HasMainBigButton => _mainBigService is not null;
    
    protected bool HasUniversalService => _universalService is not null;
    
    protected bool HasArmyAssistanceService => _armyAssistanceService is not null;
    
    /// <summary>
    /// True when no group is chosen or a button is open. The markup shows the main layout only when
    /// there is no group and no button, and shows the group layout otherwise.
    /// </summary>
    public bool IsMainView => !CurrentGroupId.HasValue || IsButtonView;
    
    public int? CurrentGroupId => ClientServicesContext.DisplayContext.GroupId;
    
    public bool IsButtonView => ClientServicesContext.DisplayContext.ButtonId.HasValue;
    
    public bool IsNextDisabled => !ClientServicesContext.DisplayContext.CanNext;
    
    public bool IsBankCategory => CurrentGroupId == 9;
    
    public bool DisableBatch => false;
    #endregion
    
    #region Page lifecycle
    protected override void OnInitialized()
    {
        // This is paired with StopListening in OnUnloaded.
        NavigationService.StartListening();
        // Each callback stores its value and then schedules StateHasChanged through
        // InvokeOnUiAsync, so a value raised off the UI thread still renders there. Groups and
        // services are copied with ToList, so the markup enumerates a fixed list.
        _groupsSubscription = ClientServicesContext.GroupInfos.Subscribe(groups =>
        {
            _groups = groups.ToList();
            InvokeOnUiAsync(StateHasChanged);
        });
        _servicesSubscription = ClientServicesContext.Services.Subscribe(services =>
        {
            _services = services.ToList();
            InvokeOnUiAsync(StateHasChanged);
        });
        _fistTopServiceSubscription = ClientServicesContext.FistTopService.Subscribe(fistTopService =>
        {
            _fistTopService = fistTopService;
            InvokeOnUiAsync(StateHasChanged);
        });
        _secondTopSubscription = ClientServicesContext.SecondTopService.Subscribe(secondTopService =>
        {
            _secondTopService = secondTopService;
            InvokeOnUiAsync(StateHasChanged);
        });
        _mainBttonSubscription = ClientServicesContext.MainBigService.Subscribe(mainBigService =>
        {
            _mainBigService = mainBigService;
            InvokeOnUiAsync(StateHasChanged);
        });
        _universalServiceSubscription = ClientServicesContext.UniversalService.Subscribe(mainBigService =>
        {
            _universalService = mainBigService;
            InvokeOnUiAsync(StateHasChanged);
        });
        _armyAssistanceServiceSubscription = ClientServicesContext.ArmyAssistanceService.Subscribe(armyAssistanceService =>
        {
            _armyAssistanceService = armyAssistanceService;
            InvokeOnUiAsync(StateHasChanged);
        });
        _currentButtonSubscription = ClientServicesContext.CurrentButton.Subscribe(currentButton =>
        {
            _currentButton = currentButton;
            InvokeOnUiAsync(StateHasChanged);
        });
    }

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();
    }

    protected override async Task OnFirstRenderAsync() 
    {
        // Any payment items left in the payments context are cleared before the base first-render
        // work runs.
        await ClienveldeNixsContext.ClearAsync(PageDisposedToken);
        await base.OnFirstRenderAsync();
    }

    public override async Task<bool> OnTimeoutAsync()
    {
        // On idle timeout the display context returns to its reset state and the language goes
        // back to the default.
        ClientServicesContext.DisplayContext.Reset();
        LanguageContext.ChangeLanguageToDefault();
        return false;
    }

    public override void OnUnloaded()
    {
        NavigationService.StopListening();
        base.OnUnloaded();
    }

    public override void Dispose()
    {
        _groupsSubscription?.Dispose();
        _servicesSubscription?.Dispose();
        _fistTopServiceSubscription?.Dispose();
        _secondTopSubscription?.Dispose();
        _mainBttonSubscription?.Dispose();
        _universalServiceSubscription?.Dispose();
        _armyAssistanceServiceSubscription?.Dispose();
        _currentButtonSubscription?.Dispose();
    }

    #endregion
    
    #region Button click handlers
    protected Task OnSelectGroup(GroupInfo serviceGroup)
    {
        // Only the display context changes here; the chosen group's services come back through the
        // Services subscription, which re-renders the page.
        ClientServicesContext.DisplayContext.ChangeGroupId(serviceGroup.GroupId);
        return Task.CompletedTask;
    }
    
    protected async Task OnSelectTopService(IClientService service)
    {
        await OnSelectService(service, ServiceStatisticType.Top);
    }

    protected async Task OnSelectBigService(IClientService service)
    {
        await OnSelectService(service, ServiceStatisticType.Big);
    }

    protected async Task OnSelectService(IClientService service, ServiceStatisticType type = ServiceStatisticType.Normal)
    {
        // The source is recorded before LoadService is sent, so it is already stored while the
        // service loads.
        SetServiceStatisticType(type);
        // A button service is kept at once for the button layout, and any other pick clears the
        // current button.
        _currentButton = service.IsButton ? service : null;
        await Mediator.Send(new LoadService(service));
    }

    private void SetServiceStatisticType(ServiceStatisticType type)
    {
        // The source is written only when HasVariable with null returns false or HasVariable with
        // Normal returns true; otherwise the recorded value is left as it is. The enum is stored
        // as its integer value.
        if (!StatisticAccounter.HasVariable("ServiceSourceStatistic", null) || StatisticAccounter.HasVariable("ServiceSourceStatistic", ServiceStatisticType.Normal))
        {
            StatisticAccounter.AddVariable("ServiceSourceStatistic", (int)type);
        }
    }

    protected override async Task<SuccessProcessResult> CardReaderOnCardInserted(CardData card)
    {
        // The base handling runs first, and every path returns its result; a matched card changes
        // only NeedCloseDialogWindow.
        var processResult = await base.CardReaderOnCardInserted(card);
        try
        {
            if (card is null)
                return processResult;
            // A payment is added from the card number. When AddByCardBinAsync returns false, the
            // page stays and the base result is returned as it came.
            var added = await ClienveldeNixsContext.AddByCardBinAsync(card.Number, Token);
            
            if (added)
            {
                processResult.NeedCloseDialogWindow = false;
                // The entry page is read inside the UI callback, after AddByCardBinAsync has
                // completed.
                InvokeOnUiAsync(() =>
                {
                    var nextPage = ClienveldeNixsContext.CurrentItem.EntryPage;
                    UIManager.LoadPage(nextPage);
                });
                // The compound OR keeps the flags already set on PaymentSource and adds
                // WeChooseBatch.
                ClienveldeNix.PaymentSource |= PaymentSource.WeChooseBatch;
                return processResult;
            }
        }
        catch(Exception ex)
        {
            // Exceptions are logged and not rethrown, so the card read still completes with the
            // result as far as it was changed.
            Logger.Error(ex);
        }
        return processResult;
    }
    
    #endregion

    #region System buttons

    private Task OnBack()
    {
        // Paging only moves the display context. The Services stream delivers the new page, and
        // CanNext decides whether the next button is shown.
        ClientServicesContext.DisplayContext.PreviousPage();
        return Task.CompletedTask;
    }

    private Task OnMainMenu()
    {
        // The main menu button uses the same Reset as the idle timeout but leaves the language as
        // it is.
        ClientServicesContext.DisplayContext.Reset();
        return Task.CompletedTask;
    }

    private Task OnNext()
    {
        ClientServicesContext.DisplayContext.NextPage();
        return Task.CompletedTask;
    }
    
    private Task OnCartClick()
    {
        // The press is counted before the multiple-services page opens.
        StatisticAccounter.Add(Garvifen.BusinessObjects.Statistic.StatisticTypes.CartButtonPress, 0);
        UIManager.LoadMultipleServicesPage();
        return Task.CompletedTask;
    }
    #endregion
}
