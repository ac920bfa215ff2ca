/*
 * Renders the kiosk's multi-service payment screen from several observable streams on the
 * client-services context. OnInitialized subscribes to groups, services, two top services, a main
 * big service and a universal service, keeps each latest value in a field and asks for a
 * re-render. BuildRenderTree picks a main layout or a group/button layout from the display
 * context's group and button ids. Clicks either move that display context (group, previous, next,
 * reset) or record a statistic source and send LoadService through the mediator. NavigationService
 * listening runs from OnInitialized until OnUnloaded, and Dispose ends all six subscriptions.
 */
namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.MultiplyServices.MultiplyServicesShow
{
    using Galdelin.Kiosk.App.BlazorApp.Components.Buttons;
    using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
    using Galdelin.Kiosk.App.BlazorApp.Components.Layout;
    using Galdelin.Kiosk.App.BlazorApp.Components.Layout.Main;
    using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Base;
    using Galdelin.Kiosk.App.BlazorApp.Components.Primitives;
    using Galdelin.Kiosk.App.BlazorApp.Components.Primitives.PaymentCount;
    using Galdelin.Kiosk.App.BlazorApp.Helpers;
    using Galdelin.Kiosk.App.BlazorApp.Services.Interfaces;
    using Galdelin.Kiosk.App.MediatR;
    using Galdelin.Kiosk.Common.Consts;
    using Galdelin.Kiosk.Common.Interfaces.ClientService;
    using Galdelin.Kiosk.Common.Interfaces.Theme;
    using Galdelin.Kiosk.Data.Enums;
    using Galdelin.Kiosk.Interfaces.Providers;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Rendering;
    using System.Reactive.Disposables;
    using ServiceGroupButton = Galdelin.Kiosk.App.BlazorApp.Components.Buttons.ServiceGroupButton;

    /// <summary>
    /// Routable page drawn by hand in BuildRenderTree, hosted in BaseLayout; all of its view state
    /// lives in ClientServicesContext.DisplayContext plus the fields the subscriptions fill.
    /// </summary>
    [Route("/MultiplyServices/MultiplyServicesShow")]
    [Layout(typeof(BaseLayout))]
    public class MultiplyServicesShowPage : PageBase
    {
        /// <summary>
        /// Name of the statistic variable that holds the source of the chosen service, written only
        /// by SetServiceStatisticType.
        /// </summary>
        private const string ServiceSourceStatistic = "ServiceSourceStatistic";

        /// <summary>
        /// Added without a value to every element this page renders, so all of them carry the same
        /// marker attribute.
        /// </summary>
        private const string ScopeAttribute = "b-3ymfocv7zf";

        [Inject]
        public IPaymentsReceiverNavigationService NavigationService { get; set; }

        [Inject]
        public IClienveldeNixsContext PaymentsContext { get; set; }

        [Inject]
        public IMultiplyClientServicesContext ClientServicesContext { get; set; }

        [Inject]
        public IKioskInfoProvider KioskInfoProvider { get; set; }

        [Inject]
        public IPageThemeService PageThemeService { get; set; }

        [Inject]
        public global::Interfaces.Statistic.IStatisticAccounter StatisticAccounter { get; set; }

        /// <summary>
        /// Latest emissions from the context streams; each is replaced as a whole on every emission
        /// and read only while rendering or handling clicks.
        /// </summary>
        private List<GroupInfo> _groups;
        private List<IClientService> _services;
        private IClientService _fistTopService;
        private IClientService _secondTopService;
        private IClientService _mainBigService;
        /// <summary>
        /// The service last chosen when it was a button, or null; the group view shows it in its
        /// banner while a button id is set.
        /// </summary>
        private IClientService _currentButton;
        private IClientService _universalService;

        /// <summary>
        /// Kept so Dispose can end each subscription; otherwise the context streams would keep
        /// calling into this page after it is gone.
        /// </summary>
        private IDisposable _groupsSubscription;
        private IDisposable _servicesSubscription;
        private IDisposable _fistTopServiceSubscription;
        private IDisposable _secondTopSubscription;
        private IDisposable _mainBttonSubscription;
        private IDisposable _universalServiceSubscription;

        public override bool UseActivityTrackerAfterStop => true;

        protected bool HasMainBigButton => _mainBigService != null;

        protected bool HasUniversalService => _universalService != null;

        /// <summary>
        /// True when no group is chosen or a button id is set, so with !IsButtonView it reduces to
        /// "no group and no button", the test used for the main layout.
        /// </summary>
        public bool IsMainView => CurrentGroupId == null || IsButtonView;

        public int? CurrentGroupId => ClientServicesContext.DisplayContext.GroupId;

        public bool IsButtonView => ClientServicesContext.DisplayContext.ButtonId.HasValue;

        /// <summary>
        /// Mirrors the display context's CanNext flag, which decides whether the Next button is
        /// rendered.
        /// </summary>
        public bool IsNextDisabled => !ClientServicesContext.DisplayContext.CanNext;

        public bool IsBankCategory => CurrentGroupId ==
#pragma warning disable
            (int)ServiceGroupType.Bank
#pragma warning restore
            ;

        /// <summary>
        /// Count shown in the cart header; a single payment while the payments context is in its
        /// default state counts as none.
        /// </summary>
        protected int PaymentCount
        {
            get
            {
                var count = PaymentsContext.ClienveldeNixs.Count;

                // Example: one payment with IsDefaultState true gives 0, so the subtitle asks for
                // the first payment; two payments give 2.
                if (count == 1 && PaymentsContext.IsDefaultState)
                {
                    return 0;
                }

                return count;
            }
        }

        public bool DisableBatch => true;

        /// <summary>
        /// Counts one show of the page, resets paging and selection, and starts navigation
        /// listening before wiring the streams.
        /// </summary>
        protected override void OnInitialized()
        {
            // Tell stat to count show multiple services page
            StatisticAccounter.Add(Garvifen.BusinessObjects.Statistic.StatisticTypes.CashPageShow, 1, 0);
            // Reset here so the page always opens at the main view, whatever group or page was
            // left in the context earlier.
            ClientServicesContext.DisplayContext.Reset();
            // Paired with StopListening in OnUnloaded.
            NavigationService.StartListening();

            // Each subscription stores the new value and calls StateHasChanged through
            // InvokeOnUiAsync rather than directly, so the re-render is handed to InvokeOnUiAsync
            // whichever thread the stream emits on.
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

            // The lambda parameter is named mainBigService but receives the universal service; it
            // only fills _universalService.
            _universalServiceSubscription = ClientServicesContext.UniversalService.Subscribe(mainBigService =>
            {
                _universalService = mainBigService;
                InvokeOnUiAsync(StateHasChanged);
            });
        }

        /// <summary>
        /// The background class is cleared before base initialization continues.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await PageThemeService.ClearBackgroundClass();
            await base.OnInitializedAsync();
        }

        protected async override Task OnFirstRenderAsync()
        {
            await base.OnFirstRenderAsync();
        }

        /// <summary>
        /// On timeout the page goes back to its main view and the language to the default, and
        /// returns true.
        /// </summary>
        public override async Task<bool> OnTimeoutAsync()
        {
            ClientServicesContext.DisplayContext.Reset();
            LanguageContext.ChangeLanguageToDefault();
            return true;
        }

        /// <summary>
        /// Stops the listening started in OnInitialized before the base unload runs.
        /// </summary>
        public override void OnUnloaded()
        {
            NavigationService.StopListening();
            base.OnUnloaded();
        }

        /// <summary>
        /// Null-conditional disposal keeps this from throwing if initialization did not reach every
        /// subscription.
        /// </summary>
        public override void Dispose()
        {
            _groupsSubscription?.Dispose();
            _servicesSubscription?.Dispose();
            _fistTopServiceSubscription?.Dispose();
            _secondTopSubscription?.Dispose();
            _mainBttonSubscription?.Dispose();
            _universalServiceSubscription?.Dispose();
        }

        /// <summary>
        /// Only changes the display context's group id; the context streams then emit the new
        /// lists, which trigger the re-render.
        /// </summary>
        protected Task OnSelectGroup(GroupInfo serviceGroup)
        {
            ClientServicesContext.DisplayContext.ChangeGroupId(serviceGroup.GroupId);
            return Task.CompletedTask;
        }

        protected async Task OnSelectTopService(IClientService service)
        {
            await OnSelectService(service, ServiceStatisticType.TopService);
        }

        /// <summary>
        /// The statistic source is set before LoadService is sent, so it is recorded before the
        /// chosen service's flow begins.
        /// </summary>
        protected async Task OnSelectService(IClientService service, ServiceStatisticType type = ServiceStatisticType.Service)
        {
            SetServiceStatisticType(type);
            // Only button services are remembered; choosing any other service clears
            // _currentButton.
            _currentButton = service.IsButton ? service : null;
            await Mediator.Send(new LoadService(service));
        }

        /// <summary>
        /// Writes the source only when none is recorded yet or the recorded one is Service, so a
        /// TopService source already recorded stays while the conditions read this way. Example:
        /// top service chosen first gives TopService; a later ordinary service leaves it. Service
        /// first, then a top service, gives TopService.
        /// </summary>
        private void SetServiceStatisticType(ServiceStatisticType type)
        {
            // Variable doesn't added yet, add new one
            if (!StatisticAccounter.HasVariable(ServiceSourceStatistic, null)
                // Variable already exist and not null, keep it the same
                // Need to check if not null, because value in property Service of type ServiceStatisticType by default is null and
                // casts to integer as 0
                || StatisticAccounter.HasVariable(ServiceSourceStatistic, ServiceStatisticType.Service))
            {
                StatisticAccounter.AddVariable(ServiceSourceStatistic, (int)type);
            }
        }

        /// <summary>
        /// From the main view (no group, no button) this leaves the page; inside a group or button
        /// it steps the display context back one page instead.
        /// </summary>
        private Task OnBack()
        {
            if (IsMainView && !IsButtonView)
            {
                UIManager.NavigateBack();
            }
            else
            {
                ClientServicesContext.DisplayContext.PreviousPage();
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Same main-view test as OnBack, but inside a group or button it resets the display
        /// context to the main view in one step.
        /// </summary>
        private Task OnMainMenu()
        {
            if (IsMainView && !IsButtonView)
            {
                UIManager.NavigateBack();
            }
            else
            {
                ClientServicesContext.DisplayContext.Reset();
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Advances the display context; the Next button is only rendered when CanNext is true.
        /// </summary>
        private Task OnNext()
        {
            ClientServicesContext.DisplayContext.NextPage();
            return Task.CompletedTask;
        }

        /// <summary>
        /// The two branches use different sequence numbers (0 and 2), so the renderer treats a
        /// switch between views as a new ButtonLayout rather than updating the old one.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (IsMainView && !IsButtonView)
            {
                builder.OpenComponent<ButtonLayout>(0);
                builder.AddAttribute(1, "Body", (RenderFragment)BuildMainViewBody);
                builder.CloseComponent();
                return;
            }

            builder.OpenComponent<ButtonLayout>(2);
            builder.AddAttribute(3, "Body", (RenderFragment)BuildGroupViewBody);
            builder.CloseComponent();
        }

        /// <summary>
        /// Main view: group column with cart search, pay-by-details banner, two top services, the
        /// services list and a row without Next.
        /// </summary>
        private void BuildMainViewBody(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "services-container");
            builder.AddAttribute(2, ScopeAttribute);

            // The main view's search opens the cart service search page; the group view opens a
            // different search page.
            BuildGroupColumn(builder, 3, () => UIManager.LoadCartServiceSearchPage(true));

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, ScopeAttribute);

            BuildPayByIbanBanner(builder, 6);

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "stack-panel-vertical services");
            builder.AddAttribute(9, ScopeAttribute);

            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "stack-panel-horizontal top-services-container");
            builder.AddAttribute(12, ScopeAttribute);

            // Each top button's click callback reads the field at click time, so it uses the
            // latest emitted top service, not the one present when it was rendered.
            builder.OpenComponent<TopServiceButton>(13);
            builder.AddComponentParameter(14, "ServiceData", _fistTopService);
            builder.AddComponentParameter(15, "OnClickAction", EventCallback.Factory.Create(this, () => OnSelectTopService(_fistTopService)));
            builder.CloseComponent();

            builder.OpenComponent<TopServiceButton>(16);
            builder.AddComponentParameter(17, "ServiceData", _secondTopService);
            builder.AddComponentParameter(18, "OnClickAction", EventCallback.Factory.Create(this, () => OnSelectTopService(_secondTopService)));
            builder.CloseComponent();

            builder.CloseElement();

            // Each helper takes one sequence number and opens a region, so its own numbers can
            // restart at 0 without clashing with this method's.
            BuildServicesBlock(builder, 19, "services-block");

            builder.CloseElement();

            // false hides Next on the main view regardless of CanNext.
            BuildButtonRow(builder, 20, false);

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Group or button view: same group column, then either the pay-by-details banner or the
        /// chosen button's banner, the services list and a row that may show Next.
        /// </summary>
        private void BuildGroupViewBody(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "services-container");
            builder.AddAttribute(2, ScopeAttribute);

            BuildGroupColumn(builder, 3, () => UIManager.LoadSerchPage(true));

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class");
            builder.AddAttribute(6, ScopeAttribute);

            // With a button id set, the banner shows the remembered button service and its name
            // instead of the pay-by-details offer.
            if (!IsButtonView)
            {
                BuildPayByIbanBanner(builder, 7);
            }
            else
            {
                builder.OpenElement(8, "div");
                builder.AddAttribute(9, "class", "banner button-info");
                builder.AddAttribute(10, ScopeAttribute);

                builder.OpenComponent<ServiceButton>(11);
                builder.AddComponentParameter(12, "CssClass", "small");
                builder.AddComponentParameter(13, "ServiceData", _currentButton);
                builder.CloseComponent();

                builder.OpenElement(14, "span");
                builder.AddAttribute(15, "class", "button-info-txt");
                builder.AddAttribute(16, ScopeAttribute);
                // Null-conditional, so the banner renders with empty text when no button service
                // is remembered.
                builder.AddContent(17, _currentButton?.Name);
                builder.CloseElement();

                builder.CloseElement();
            }

            BuildServicesBlock(builder, 18, "services-block extended");

            // true lets Next appear here when the display context reports it can advance.
            BuildButtonRow(builder, 19, true);

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Builds the left column: cart header with payment count and subtitle, a search button
        /// running searchAction, one button per group and a clock.
        /// </summary>
        private void BuildGroupColumn(RenderTreeBuilder builder, int sequence, Action searchAction)
        {
            builder.OpenRegion(sequence);

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "group-column");
            builder.AddAttribute(2, ScopeAttribute);

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "cart-header");
            builder.AddAttribute(5, ScopeAttribute);

            builder.OpenComponent<PaymentCountDisplayer>(6);
            // PaymentCount is read twice per render (here and for the subtitle); both reads go
            // through the default-state rule.
            builder.AddComponentParameter(7, "PaymentCount", PaymentCount);
            builder.CloseComponent();

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "cart-header-text");
            builder.AddAttribute(10, ScopeAttribute);

            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "cart-header-title");
            builder.AddAttribute(13, ScopeAttribute);
            AddTranslate(builder, 14, 2427, "КОШИК ПЛАТЕЖІВ");
            builder.CloseElement();

            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "cart-header-subtitle truncate");
            builder.AddAttribute(17, ScopeAttribute);
            // Subtitle follows the same count: 0 asks for the first payment, anything else for the
            // next.
            if (PaymentCount == 0)
            {
                AddTranslate(builder, 18, 2420, "Додайте перший платіж");
            }
            else
            {
                AddTranslate(builder, 19, 2421, "Додайте наступний платіж");
            }
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();

            builder.OpenComponent<HeaderSearchButton>(20);
            builder.AddComponentParameter(21, "CssClass", "header-button-height cart-search-btn");
            builder.AddComponentParameter(22, "IsLeft", true);
            builder.AddComponentParameter(23, "OnClickAction", EventCallback.Factory.Create(this, searchAction));
            builder.CloseComponent();

            builder.OpenElement(24, "section");
            builder.AddAttribute(25, "class", "service-groups ext");
            builder.AddAttribute(26, ScopeAttribute);
            // Iterates _groups as stored by the groups subscription; the list is replaced, never
            // changed in place.
            foreach (var group in _groups)
            {
                builder.OpenComponent<ServiceGroupButton>(27);
                // Only the group whose id equals CurrentGroupId gets the active class; in the main
                // view CurrentGroupId is null, so none is marked.
                builder.AddComponentParameter(28, "CssClass", CssHelper.Combine(string.Empty, CssHelper.IfTrue(CurrentGroupId == group.GroupId, "active", null)));
                builder.AddComponentParameter(29, "GroupInfo", group);
                // The foreach variable is a fresh variable each iteration, so every button's
                // callback selects its own group.
                builder.AddComponentParameter(30, "OnClickAction", EventCallback.Factory.Create(this, () => OnSelectGroup(group)));
                builder.CloseComponent();
            }
            builder.CloseElement();

            builder.OpenComponent<FooterClock>(31);
            builder.AddComponentParameter(32, "CssClass", "foter-clock-popup");
            builder.CloseComponent();

            builder.CloseElement();

            builder.CloseRegion();
        }

        /// <summary>
        /// Banner offering payment by an organisation's bank details through the universal service.
        /// </summary>
        private void BuildPayByIbanBanner(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "banner pay-by-iban-banner");
            builder.AddAttribute(2, ScopeAttribute);

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "stack-panel-vertical banner-text");
            builder.AddAttribute(5, ScopeAttribute);
            AddTranslate(builder, 6, 2277, "НЕ ВДАЄТЬСЯ ЗНАЙТИ ПОТРІБНУ ПОСЛУГУ?", "header-txt");
            AddTranslate(builder, 7, 2278, "Сплачуйте за банківськими реквізитами організації");
            builder.CloseElement();

            builder.OpenComponent<MainButton>(8);
            builder.AddComponentParameter(9, "CssClass", "btn-base btn-gradient-accent btn-gradient-accent-header");
            // Disabled when there is no universal service or it is inactive: a null service makes
            // the ?? give false, so Disabled is true.
            builder.AddComponentParameter(10, "Disabled", !(_universalService?.IsActive ?? false));
            // Records the source as Service and loads the universal service through the same path
            // as any listed service.
            builder.AddComponentParameter(11, "OnClickAction", EventCallback.Factory.Create(this, () => OnSelectService(_universalService, ServiceStatisticType.Service)));
            builder.AddAttribute(12, "ChildContent", (RenderFragment)(content => AddTranslate(content, 0, 2279, "ОПЛАТА ЗА РЕКВІЗИТАМИ")));
            builder.CloseComponent();

            builder.CloseElement();

            builder.CloseRegion();
        }

        /// <summary>
        /// Renders one large button per current service with free and new labels; the same section
        /// is used by both views, only the CSS class differs.
        /// </summary>
        private void BuildServicesBlock(RenderTreeBuilder builder, int sequence, string cssClass)
        {
            builder.OpenRegion(sequence);

            builder.OpenElement(0, "section");
            builder.AddAttribute(1, "class", cssClass);
            builder.AddAttribute(2, ScopeAttribute);
            // Before the services stream first emits, the section renders empty.
            if (_services != null)
            {
                foreach (var service in _services)
                {
                    builder.OpenComponent<ServiceButton>(3);
                    builder.AddComponentParameter(4, "CssClass", "big");
                    builder.AddComponentParameter(5, "UseFreeLabel", true);
                    builder.AddComponentParameter(6, "UseNewLabel", true);
                    builder.AddComponentParameter(7, "ServiceData", service);
                    // Each button captures its own service, so clicks load exactly the service
                    // that was drawn.
                    builder.AddComponentParameter(8, "OnClickAction", EventCallback.Factory.Create(this, () => OnSelectService(service, ServiceStatisticType.Service)));
                    builder.CloseComponent();
                }
            }
            builder.CloseElement();

            builder.CloseRegion();
        }

        /// <summary>
        /// Back and Main menu are always present; Next is added only when allowed by the caller and
        /// by the display context.
        /// </summary>
        private void BuildButtonRow(RenderTreeBuilder builder, int sequence, bool allowNext)
        {
            builder.OpenRegion(sequence);

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "stack-panel-horizontal ext-button-row");
            builder.AddAttribute(2, ScopeAttribute);

            builder.OpenComponent<MainButton>(3);
            builder.AddComponentParameter(4, "OnClickAction", EventCallback.Factory.Create(this, OnBack));
            builder.AddComponentParameter(5, "CssClass", "btn-base btn-page-size btn-accent-0 btn-back-white-arrow");
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(content => AddTranslate(content, 0, 2571, "НАЗАД")));
            builder.CloseComponent();

            builder.OpenComponent<GreenBorderButton>(7);
            builder.AddComponentParameter(8, "OnClickAction", EventCallback.Factory.Create(this, OnMainMenu));
            builder.AddAttribute(9, "ChildContent", (RenderFragment)(content => AddTranslate(content, 0, 101, "ГОЛОВНЕ МЕНЮ")));
            builder.CloseComponent();

            // Because the button is left out when IsNextDisabled is true, the page never renders a
            // disabled Next.
            if (allowNext && !IsNextDisabled)
            {
                builder.OpenComponent<MainButton>(10);
                builder.AddComponentParameter(11, "OnClickAction", EventCallback.Factory.Create(this, OnNext));
                builder.AddComponentParameter(12, "Disabled", IsNextDisabled);
                builder.AddComponentParameter(13, "CssClass", "btn-base btn-page-size btn-green-next-border btn-next-white-arrow-typo btn-next-white-arrow");
                builder.AddAttribute(14, "ChildContent", (RenderFragment)(content => AddTranslate(content, 0, 2570, "ВПЕРЕД")));
                builder.CloseComponent();
            }

            builder.CloseElement();

            builder.CloseRegion();
        }

        /// <summary>
        /// Wraps a Translate component in its own region so its fixed sequence numbers 0 to 3 can
        /// be reused at any call site; defaultValue is the text passed with uid.
        /// </summary>
        private static void AddTranslate(RenderTreeBuilder builder, int sequence, int uid, string defaultValue, string cssClass = null)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<Translate>(0);
            builder.AddComponentParameter(1, "Uid", uid);
            builder.AddComponentParameter(2, "DefaultValue", defaultValue);
            // CssClass is passed only when given, so callers without one leave the component's
            // parameter unset.
            if (cssClass != null)
            {
                builder.AddComponentParameter(3, "CssClass", cssClass);
            }
            builder.CloseComponent();
            builder.CloseRegion();
        }
    }
}
