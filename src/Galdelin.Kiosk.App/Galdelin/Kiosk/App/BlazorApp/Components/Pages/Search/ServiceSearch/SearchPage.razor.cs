/*
 * Renders a kiosk search page whose result list, paging state and fallback service all arrive as
 * observable streams from injected contexts. OnInitialized records a page statistic, resets the
 * search context and subscribes to those streams, and each emission stores a value and asks for a
 * re-render; Dispose releases the subscriptions. Typing in the search input feeds
 * ChangeSearchText, and the paging arrows call GoBack or GoNext. Choosing a service sends a
 * LoadService request through MediatR. The render tree is built by hand, and its footer buttons
 * are pushed into a section of the layout.
 */
using System.Reactive.Linq;
using AutoMapper;
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.Search;
using Galdelin.Kiosk.App.BlazorApp.Components.Keyboards.TextKeyboards;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Base;
using Galdelin.Kiosk.App.BlazorApp.State.Interfaces.Inputs;
using Galdelin.Kiosk.App.MediatR;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Common.Interfaces.Search;
using Galdelin.Kiosk.Data.BusinessObjects;
using Galdelin.Kiosk.Data.Enums;
using Interfaces.Statistic;
using MediatR;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Sections;
using Garvifen.BusinessObjects.Statistic;
using StatisticTypes = Garvifen.BusinessObjects.Statistic.StatisticTypes;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.Search.ServiceSearch;

/// <summary>
/// Routable page shown in ServicePageHederlessLayout, which supplies the footer section this page
/// fills. Several members are virtual, so a derived page can swap the search context, statistic
/// identifiers and cart flag while reusing this rendering.
/// </summary>
[Layout(typeof(Layout.ServicePageHederlessLayout))]
[Route("/Search/SearchPage")]
public class SearchPage : PageBase
{
    /// <summary>
    /// Added as an attribute with no value to every element this page renders, which is how
    /// Blazor's isolated CSS selectors match the page's own markup.
    /// </summary>
    private const string CssScope = "b-9ccs3poz7k";

    private const string PagingButtonCssClass = "btn-base search-service-paging-btn search-service-paging-btn-image";

    private const string FooterButtonCssClass = "btn-base btn-page-size btn-secondary-2-border";

    /// <summary>
    /// These four subscriptions are created in OnInitialized and must be disposed with the page, or
    /// the contexts would keep calling back into a dead component.
    /// </summary>
    private IDisposable _servicesSub;
    private IDisposable _canGoNextSub;
    private IDisposable _canGoBackSub;
    private IDisposable _universalServiceSub;

    [Inject]
    public IInputMediator InputMediator { get; set; }

    [Inject]
    public virtual ISearchContext ServiceSearchContext { get; set; }

    /// <summary>
    /// Every search call goes through this property, so an override can redirect the page to
    /// another context without replacing the injected one.
    /// </summary>
    public virtual ISearchContext SearchContext => ServiceSearchContext;

    [Inject]
    public IClientServicesContext ClientServicesContext { get; set; }

    [Inject]
    public IMapper Mapper { get; set; }

    [Inject]
    public IStatisticAccounter StatisticAccounter { get; set; } = default!;

    protected virtual StatisticTypes StatisticTypes => StatisticTypes.SearchPage;

    protected virtual int StatisticObj => (int)SearchPageType.SearchPage;

    /// <summary>
    /// Remains null until the first render captures the SearchInput reference, so the first render
    /// always takes the empty-text branch.
    /// </summary>
    protected Components.Inputs.RegexInputs.TextBoxes.ExtTextBox? Input { get; set; }

    public IEnumerable<IClientService>? Services { get; private set; }

    public bool GoNextDisabled { get; private set; }

    public bool GoBackDisabled { get; private set; }

    /// <summary>
    /// Filled from ClientServicesContext and shown only when text has been typed and nothing
    /// matches; it stays null until the stream emits.
    /// </summary>
    protected IClientService? UniversalService;

    protected virtual bool IsCart => false;

    /// <summary>
    /// Records one statistic entry of the page's type and object with a zero amount each time the
    /// page initialises.
    /// </summary>
    protected override void OnInitialized()
    {
        StatisticAccounter.Add(StatisticTypes, StatisticObj, decimal.Zero);
        // Reset runs before any subscription is made, so the page starts from the context's reset
        // state, not from an earlier search.
        SearchContext.ResetState();
        _servicesSub = SearchContext.Services
            .Select(items => items.Select(tuple => tuple.Item1))
            .Subscribe(list =>
            {
                Services = list;
                // Re-rendering goes through InvokeOnUiAsync because an observable can emit on a
                // thread other than the renderer's.
                InvokeOnUiAsync(StateHasChanged);
            });

        _canGoNextSub = SearchContext.CanGoNext.Subscribe(x =>
        {
            // The context reports whether paging is possible, and the button needs the opposite:
            // true becomes Disabled = false.
            GoNextDisabled = !x;
            InvokeOnUiAsync(StateHasChanged);
        });

        _canGoBackSub = SearchContext.CanGoBack.Subscribe(x =>
        {
            GoBackDisabled = !x;
            InvokeOnUiAsync(StateHasChanged);
        });

        _universalServiceSub =
            ClientServicesContext.UniversalService.Subscribe(mainBigService =>
            {
                UniversalService = mainBigService;
                InvokeOnUiAsync(StateHasChanged);
            });

        base.OnInitialized();
    }

    /// <summary>
    /// Null-conditional disposal covers a page disposed before OnInitialized assigned the
    /// subscriptions.
    /// </summary>
    public override void Dispose()
    {
        _servicesSub?.Dispose();
        _canGoNextSub?.Dispose();
        _canGoBackSub?.Dispose();
        _universalServiceSub?.Dispose();
        base.Dispose();
    }

    /// <summary>
    /// Passes every change of the input's content to the context; the results then come back
    /// through the Services subscription, not through a return value.
    /// </summary>
    private Task SearchTextChangedAsync(string args)
    {
        SearchContext.ChangeSearchText(args);
        return Task.CompletedTask;
    }

    /// <summary>
    /// The request carries IsCart and the Search statistic type, and the MediatR handler decides
    /// what loading the service means.
    /// </summary>
    protected async Task OnSelectService(IClientService service)
    {
        await Mediator.Send(new LoadService(service, isCart: IsCart, serviceStatisticType: ServiceStatisticType.Search));
    }

    private Task GoBack()
    {
        SearchContext.GoBack();
        return Task.CompletedTask;
    }

    private Task GoNext()
    {
        SearchContext.GoNext();
        return Task.CompletedTask;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Footer content goes into the layout's FooterButtonsSection, not into this page's markup;
        // its sequence numbers 3 to 22 are taken by BuildFooterButtons, so the page body starts at
        // 24.
        builder.OpenComponent<SectionContent>(0);
        builder.AddComponentParameter(1, "SectionId", Components.Layout.ServicePageHederlessLayout.FooterButtonsSection);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)BuildFooterButtons);
        builder.CloseComponent();

        builder.OpenElement(24, "div");
        builder.AddAttribute(25, "class", "service-page-content-wrapper");
        builder.AddAttribute(26, CssScope);

        builder.OpenElement(27, "div");
        builder.AddAttribute(28, "class", "stack-panel-vertical column-block");
        builder.AddAttribute(29, CssScope);

        builder.OpenElement(30, "div");
        builder.AddAttribute(31, "class", "services-find-result-container");
        builder.AddAttribute(32, CssScope);

        // There are three states: no text shows a prompt between the arrows, text with matches
        // shows the result buttons, and text with no matches (Services null or empty) shows a
        // not-found message and the universal service.
        if (string.IsNullOrEmpty(Input?.Content))
        {
            // AddPagingButton takes four sequence numbers from its start value, so 33 to 36 are
            // used here and the next element starts at 37; 43 and 60 leave the same gap.
            AddPagingButton(builder, 33, "btn-left-arrow-image", GoBackDisabled, GoBack);

            builder.OpenElement(37, "div");
            builder.AddAttribute(38, "class", "find-text-result");
            builder.AddAttribute(39, CssScope);
            builder.OpenComponent<Translate>(40);
            builder.AddComponentParameter(41, "CssClass", "");
            builder.AddComponentParameter(42, "Uid", 1235);
            builder.CloseComponent();
            builder.CloseElement();

            AddPagingButton(builder, 43, "btn-right-arrow-image", GoNextDisabled, GoNext);
        }
        else if (Services?.Any() == true)
        {
            AddPagingButton(builder, 47, "btn-left-arrow-image", GoBackDisabled, GoBack);

            builder.OpenElement(51, "section");
            builder.AddAttribute(52, "class", "services-block");
            builder.AddAttribute(53, CssScope);
            foreach (var service in Services)
            {
                builder.OpenComponent<ServiceButton>(54);
                builder.AddComponentParameter(55, "CssClass", "big");
                builder.AddComponentParameter(56, "UseFreeLabel", true);
                builder.AddComponentParameter(57, "UseNewLabel", true);
                builder.AddComponentParameter(58, "ServiceData", service);
                // The lambda captures the loop variable; C# foreach gives each iteration its own
                // variable, so each button selects its own service.
                builder.AddComponentParameter(59, "OnClickAction", EventCallback.Factory.Create(this, () => OnSelectService(service)));
                builder.CloseComponent();
            }
            builder.CloseElement();

            AddPagingButton(builder, 60, "btn-right-arrow-image", GoNextDisabled, GoNext);
        }
        else
        {
            builder.OpenElement(64, "div");
            builder.AddAttribute(65, "class", "not-found");
            builder.AddAttribute(66, CssScope);

            builder.OpenElement(67, "div");
            builder.AddAttribute(68, "class", "find-text-result");
            builder.AddAttribute(69, CssScope);
            builder.OpenComponent<Translate>(70);
            builder.AddComponentParameter(71, "CssClass", "");
            builder.AddComponentParameter(72, "Uid", 1236);
            builder.CloseComponent();

            builder.OpenElement(74, "div");
            builder.AddAttribute(75, "class", "sub-header");
            builder.AddAttribute(76, CssScope);
            builder.OpenComponent<Translate>(77);
            builder.AddComponentParameter(78, "CssClass", "sub-header");
            builder.AddComponentParameter(79, "Uid", 2262);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(81, "div");
            builder.AddAttribute(82, "class", "univesal-btn");
            builder.AddAttribute(83, CssScope);
            builder.OpenComponent<ServiceButton>(84);
            builder.AddComponentParameter(85, "CssClass", "big");
            builder.AddComponentParameter(86, "UseFreeLabel", true);
            builder.AddComponentParameter(87, "UseNewLabel", true);
            builder.AddComponentParameter(88, "ServiceData", UniversalService);
            // UniversalService is read when the button is clicked, not when this line runs, so a
            // value that arrives later is still used.
            builder.AddComponentParameter(89, "OnClickAction", EventCallback.Factory.Create(this, () => OnSelectService(UniversalService)));
            builder.CloseComponent();

            builder.OpenElement(91, "span");
            builder.AddAttribute(92, "class", "truncate-2-lines serv-name");
            builder.AddAttribute(93, CssScope);
            builder.AddContent(94, UniversalService?.Name);
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }

        builder.CloseElement();

        builder.OpenElement(96, "div");
        builder.AddAttribute(97, "class", "stack-panel-vertical input-block");
        builder.AddAttribute(98, CssScope);
        builder.OpenComponent<SearchInput>(99);
        builder.AddComponentParameter(100, "InputMediator", InputMediator);
        builder.AddComponentParameter(101, "HighlightHasError", true);
        builder.AddComponentParameter(102, "CssClass", "");
        builder.AddComponentParameter(103, "EnableHorizontalAutoscroll", true);
        // ContentChanged is the only link from the keyboard-driven input back to the search
        // context.
        builder.AddComponentParameter(104, "ContentChanged", EventCallback.Factory.Create<string>(this, SearchTextChangedAsync));
        builder.AddComponentParameter(105, "Name", "Search");
        // The captured SearchInput is stored as ExtTextBox so its Content can choose the branch on
        // the next render.
        builder.AddComponentReferenceCapture(106, value => Input = (SearchInput)value);
        builder.CloseComponent();
        builder.CloseElement();

        // The keyboard and the search input get the same InputMediator, which links key presses to
        // the input.
        builder.OpenComponent<TextKeyboard>(108);
        builder.AddComponentParameter(109, "InputMediator", InputMediator);
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseElement();
    }

    private void BuildFooterButtons(RenderTreeBuilder builder)
    {
        builder.OpenComponent<BackButton>(3);
        builder.CloseComponent();

        builder.OpenComponent<HomeButton>(5);
        builder.CloseComponent();

        // Cart button: rendered with Disabled fixed to true, and its click handler loads the
        // payment info page.
        builder.OpenComponent<MainButton>(7);
        builder.AddComponentParameter(8, "OnClickAction", EventCallback.Factory.Create(this, () => UIManager.LoadPaymentInfoPage(true)));
        builder.AddComponentParameter(9, "CssClass", FooterButtonCssClass);
        builder.AddComponentParameter(10, "Disabled", true);
        builder.AddAttribute(11, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<Translate>(12);
            content.AddComponentParameter(13, "Uid", 1826);
            // DefaultValue is the text shown when Translate has no entry for the Uid.
            content.AddComponentParameter(14, "DefaultValue", "КОШИК");
            content.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MainButton>(16);
        builder.AddComponentParameter(17, "OnClickAction", EventCallback.Factory.Create(this, () => UIManager.LoadPaymentInfoPage(true)));
        builder.AddComponentParameter(18, "CssClass", FooterButtonCssClass);
        builder.AddAttribute(19, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<Translate>(20);
            content.AddComponentParameter(21, "Uid", 1492);
            content.AddComponentParameter(22, "DefaultValue", "СТАТУС ПЛАТЕЖУ");
            content.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Renders one arrow button; the sequence argument and the three numbers after it must not
    /// collide with other sequence numbers in the same render tree.
    /// </summary>
    private void AddPagingButton(RenderTreeBuilder builder, int sequence, string arrowCssClass, bool disabled, Func<Task> onClick)
    {
        builder.OpenComponent<MainButton>(sequence);
        builder.AddComponentParameter(sequence + 1, "CssClass", $"{PagingButtonCssClass} {arrowCssClass}");
        builder.AddComponentParameter(sequence + 2, "Disabled", disabled);
        builder.AddComponentParameter(sequence + 3, "OnClickAction", EventCallback.Factory.Create(this, onClick));
        builder.CloseComponent();
    }
}
