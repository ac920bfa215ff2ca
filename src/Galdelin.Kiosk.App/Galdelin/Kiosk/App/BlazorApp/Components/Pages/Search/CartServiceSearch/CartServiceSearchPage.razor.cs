/*
 * Cart-mode service search screen: typed text is sent to the injected cart search context, and the
 * page renders one of three states from the inherited search state. The on-screen TextKeyboard and
 * the SearchInput share the inherited InputMediator, so key presses reach the input. The input's
 * ContentChanged callback forwards the text to SearchContext.ChangeSearchText. The arrow buttons
 * call GoBack and GoNext on the same context. An empty query shows a prompt between the paging
 * arrows, matches show a page of service buttons, and no matches offer the universal service. The
 * inherited Services, UniversalService, GoBackDisabled, GoNextDisabled and OnSelectService supply
 * the data and actions.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.Search;
using Galdelin.Kiosk.App.BlazorApp.Components.Keyboards.TextKeyboards;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Search.ServiceSearch;
using Galdelin.Kiosk.Common.Interfaces.Search;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Sections;
using Garvifen.BusinessObjects.Statistic;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.Search.CartServiceSearch
{
	[Microsoft.AspNetCore.Components.Route("/Search/CartServiceSearch")]
	[Layout(typeof(ServicePageHederlessLayout))]
	public class CartServiceSearchPage : SearchPage
	{
		/// <summary>
		/// The two paging styles share every class except the final arrow image class, which picks
		/// the left or right arrow.
		/// </summary>
		private const string LeftPagingButtonCss = "btn-base search-service-paging-btn search-service-paging-btn-image btn-left-arrow-image";
		private const string RightPagingButtonCss = "btn-base search-service-paging-btn search-service-paging-btn-image btn-right-arrow-image";

		[Inject]
		public ICartSearchContext CartSearchContext { get; set; }

		protected override bool IsCart => true;
		/// <summary>
		/// Routing the inherited SearchContext to the cart context makes all base-class search
		/// logic act on cart search state.
		/// </summary>
		public override ISearchContext SearchContext => CartSearchContext;

		protected override StatisticTypes StatisticTypes => StatisticTypes.CartSearch;
		protected override int StatisticObj => 2;

		/// <summary>
		/// Returns a completed task only so the method fits the async EventCallback signature; the
		/// text change itself happens synchronously in the context.
		/// </summary>
		private Task SearchTextChangedAsync(string args)
		{
			SearchContext.ChangeSearchText(args);
			return Task.CompletedTask;
		}

		/// <summary>
		/// Paging is kept in the search context; the page only forwards the tap, and the re-render
		/// after the callback picks up the new page and button states.
		/// </summary>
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

		/// <summary>
		/// The sequence numbers are fixed per call site because Blazor's diffing matches frames by
		/// them, so each branch keeps its own distinct range.
		/// </summary>
		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			// The Back and Home buttons are sent into the layout's footer section through
			// SectionContent instead of being drawn inside this page's markup.
			builder.OpenComponent<SectionContent>(0);
			builder.AddComponentParameter(1, "SectionId", ServicePageHederlessLayout.FooterButtonsSection);
			builder.AddAttribute(2, "ChildContent", (RenderFragment)(footer =>
			{
				footer.OpenComponent<BackButton>(3);
				footer.CloseComponent();
				footer.AddMarkupContent(4, "\n    ");
				footer.OpenComponent<HomeButton>(5);
				footer.CloseComponent();
			}));
			builder.CloseComponent();

			builder.OpenElement(7, "div");
			builder.AddAttribute(8, "class", "service-page-content-wrapper");
			builder.OpenElement(10, "div");
			builder.AddAttribute(11, "class", "stack-panel-vertical column-block");
			builder.OpenElement(13, "div");
			builder.AddAttribute(14, "class", "services-find-result-container");

			// Input is only set by the reference capture further down, after the first render, so
			// the first render always takes this empty-query branch.
			if (string.IsNullOrEmpty(Input?.Content))
			{
				builder.OpenComponent<MainButton>(16);
				builder.AddComponentParameter(17, "CssClass", LeftPagingButtonCss);
				builder.AddComponentParameter(18, "Disabled", GoBackDisabled);
				builder.AddComponentParameter(19, "OnClickAction", EventCallback.Factory.Create(this, GoBack));
				builder.CloseComponent();

				builder.OpenElement(20, "div");
				builder.AddAttribute(21, "class", "find-text-result");
				builder.OpenComponent<Translate>(23);
				builder.AddComponentParameter(24, "CssClass", "");
				builder.AddComponentParameter(25, "Uid", 1235);
				builder.CloseComponent();
				builder.CloseElement();

				builder.OpenComponent<MainButton>(26);
				builder.AddComponentParameter(27, "CssClass", RightPagingButtonCss);
				builder.AddComponentParameter(28, "Disabled", GoNextDisabled);
				builder.AddComponentParameter(29, "OnClickAction", EventCallback.Factory.Create(this, GoNext));
				builder.CloseComponent();
			}
			else if (Services?.Any() == true)
			{
				builder.OpenComponent<MainButton>(30);
				builder.AddComponentParameter(31, "CssClass", LeftPagingButtonCss);
				builder.AddComponentParameter(32, "Disabled", GoBackDisabled);
				builder.AddComponentParameter(33, "OnClickAction", EventCallback.Factory.Create(this, GoBack));
				builder.CloseComponent();

				builder.OpenElement(34, "section");
				builder.AddAttribute(35, "class", "services-block");
				// foreach gives each iteration its own variable, so every button's lambda selects
				// its own service and not the last one in the list.
				foreach (var service in Services)
				{
					builder.OpenComponent<ServiceButton>(37);
					builder.AddComponentParameter(38, "CssClass", "big");
					builder.AddComponentParameter(39, "UseFreeLabel", true);
					builder.AddComponentParameter(40, "UseNewLabel", true);
					builder.AddComponentParameter(41, "ServiceData", service);
					builder.AddComponentParameter(42, "OnClickAction", EventCallback.Factory.Create(this, () => OnSelectService(service)));
					builder.CloseComponent();
				}
				builder.CloseElement();

				builder.OpenComponent<MainButton>(43);
				builder.AddComponentParameter(44, "CssClass", RightPagingButtonCss);
				builder.AddComponentParameter(45, "Disabled", GoNextDisabled);
				builder.AddComponentParameter(46, "OnClickAction", EventCallback.Factory.Create(this, GoNext));
				builder.CloseComponent();
			}
			else
			{
				// The not-found state has no paging arrows; it shows the translated messages and
				// one button for UniversalService, with its name under it.
				builder.OpenElement(47, "div");
				builder.AddAttribute(48, "class", "not-found");

				builder.OpenElement(50, "div");
				builder.AddAttribute(51, "class", "find-text-result");
				builder.OpenComponent<Translate>(53);
				builder.AddComponentParameter(54, "CssClass", "");
				builder.AddComponentParameter(55, "Uid", 1236);
				builder.CloseComponent();
				builder.AddMarkupContent(56, "\n                        ");
				builder.OpenElement(57, "div");
				builder.AddAttribute(58, "class", "sub-header");
				builder.OpenComponent<Translate>(60);
				builder.AddComponentParameter(61, "CssClass", "sub-header");
				builder.AddComponentParameter(62, "Uid", 2262);
				builder.CloseComponent();
				builder.CloseElement();
				builder.CloseElement();

				builder.AddMarkupContent(63, "\n                    ");
				builder.OpenElement(64, "div");
				builder.AddAttribute(65, "class", "univesal-btn");
				builder.OpenComponent<ServiceButton>(67);
				builder.AddComponentParameter(68, "CssClass", "big");
				builder.AddComponentParameter(69, "UseFreeLabel", true);
				builder.AddComponentParameter(70, "UseNewLabel", true);
				builder.AddComponentParameter(71, "ServiceData", UniversalService);
				builder.AddComponentParameter(72, "OnClickAction", EventCallback.Factory.Create(this, () => OnSelectService(UniversalService)));
				builder.CloseComponent();
				builder.AddMarkupContent(73, "\n                        ");
				builder.OpenElement(74, "span");
				builder.AddAttribute(75, "class", "truncate-2-lines serv-name");
				builder.AddContent(77, UniversalService.Name);
				builder.CloseElement();
				builder.CloseElement();

				builder.CloseElement();
			}

			builder.CloseElement();

			builder.OpenElement(79, "div");
			builder.AddAttribute(80, "class", "stack-panel-vertical input-block");
			builder.OpenComponent<SearchInput>(82);
			builder.AddComponentParameter(83, "InputMediator", InputMediator);
			builder.AddComponentParameter(84, "HighlightHasError", true);
			builder.AddComponentParameter(85, "CssClass", "");
			builder.AddComponentParameter(86, "EnableHorizontalAutoscroll", true);
			// Every content change is forwarded at once, so the search context sees each keystroke
			// rather than a finished query.
			builder.AddComponentParameter(87, "ContentChanged", EventCallback.Factory.Create<string>(this, SearchTextChangedAsync));
			builder.AddComponentParameter(88, "Name", "Search");
			// Captures the SearchInput instance so later renders can read Input.Content to choose
			// the branch.
			builder.AddComponentReferenceCapture(89, value => Input = (SearchInput)value);
			builder.CloseComponent();
			builder.CloseElement();

			// Passing the same InputMediator as the SearchInput is what links the keyboard's keys
			// to that input.
			builder.OpenComponent<TextKeyboard>(91);
			builder.AddComponentParameter(92, "InputMediator", InputMediator);
			builder.CloseComponent();

			builder.CloseElement();
			builder.CloseElement();
		}
	}
}
