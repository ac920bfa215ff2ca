/*
 * Builds the bill-payment details screen. On initialization it reads the utility's pay amount,
 * gets the commission on that amount from the client payment, and stores the amount, the
 * commission and their total. BuildRenderTree then puts the footer buttons, logo, header and
 * subheader into sections that the layout renders. It also lays out the payer data, the provider
 * message and the sum block. The counter hint, warning and button depend on whether the utility
 * has counters. The click handlers hand navigation to UIManager, which sends amount changes and
 * counter edits to their own screens.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons;
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons.SelectLiveValue;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout.Headers;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Communal.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Communal.Base.Data;
using Galdelin.Kiosk.App.BlazorApp.Components.Primitives.DetailsInfo;
using Galdelin.Kiosk.App.BlazorApp.Components.Primitives.ProviderInfo;
using Galdelin.Kiosk.App.BlazorApp.Components.Primitives.ServiceHeaderLogo;
using Galdelin.Kiosk.App.BlazorApp.Components.Primitives.SumDetails;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Sections;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.Communal.CommunalDetails
{
	[Route("/Communal/CommunalDetailsPage")]
	[Layout(typeof(ServicePageLayout))]
	public class CommunalDetailsPage : BaseCommunalPage
	{
		/// <summary>
		/// This string is added as an attribute with no value to every element the page renders,
		/// which is how Blazor CSS isolation ties the page's scoped styles to those elements.
		/// </summary>
		private const string CssScope = "b-tkq6wjmuid";

		/// <summary>
		/// These three sums are set once in OnInitialized and are not recalculated on later
		/// renders, so a new amount shows only when the page is initialized again.
		/// </summary>
		public decimal PaySum { get; set; }
		public decimal CommissionByPaySum { get; set; }
		public decimal PaySumWithCommission { get; set; }

		/// <summary>
		/// True when the utility is null, when it has no counters, or when at least one counter has
		/// IsEntered. It is false only when counters exist and none is entered, which is the case
		/// that shows the warning in the bottom block.
		/// </summary>
		public bool CounterEntered => CommunalUtility?.Counters?.HasItems() != true || CommunalUtility?.Counters?.Any(x => x.IsEntered) != false;

		public bool HasCounters => CommunalUtility?.Counters?.HasItems() == true;

		protected override void OnInitialized()
		{
			// The base call comes first so that BaseCommunalPage has already set UtilityPayment,
			// which the logo section reads.
			base.OnInitialized();

			PaySum = CommunalUtility?.PayAmount ?? decimal.Zero;
			// The commission falls back to zero when there is no client payment. For example, an
			// amount of 100 with a commission of 2 gives a total of 102, and with no utility all
			// three sums are 0.
			CommissionByPaySum = ClienveldeNix?.GetCommissionByPaySum(PaySum) ?? decimal.Zero;
			PaySumWithCommission = PaySum + CommissionByPaySum;
		}

		/// <summary>
		/// Continue and Back both send the customer to the communal items list.
		/// </summary>
		private Task OnNext()
		{
			UIManager.LoadCommunallItemsListPage();
			return Task.CompletedTask;
		}

		private Task OnBack()
		{
			UIManager.LoadCommunallItemsListPage();
			return Task.CompletedTask;
		}

		/// <summary>
		/// Passes the current utility so the amount-entry screen works on the same bill.
		/// </summary>
		private Task EnterPayAmounntClick()
		{
			return UIManager.LoadCommunalEnterAmountPage(CommunalUtility);
		}

		private Task EditCounterClick()
		{
			return UIManager.LoadCounterEditPage(Params.CommunalUtility);
		}

		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			// Each SectionContent sends its child content to the outlet with the matching
			// SectionId in ServicePageLayout or ServiceHeader, so the footer and header parts
			// appear outside this page's own markup.
			builder.OpenComponent<SectionContent>(0);
			builder.AddComponentParameter(1, "SectionId", ServicePageLayout.FooterButtonsSection);
			builder.AddAttribute(2, "ChildContent", (RenderFragment)(footer =>
			{
				footer.OpenComponent<BackButton>(3);
				footer.AddComponentParameter(4, "OnClickAction", EventCallback.Factory.Create(this, OnBack));
				footer.CloseComponent();
				footer.AddMarkupContent(5, "\n    ");
				footer.OpenComponent<GreenSolidButton>(6);
				footer.AddComponentParameter(7, "CssClass", "font-size-32 btn-next-big-size communal-save-btn");
				footer.AddComponentParameter(8, "Disabled", IsNextButtonDisabled);
				footer.AddComponentParameter(9, "OnClickAction", EventCallback.Factory.Create(this, OnNext));
				// AddTranslate uses the numbers sequence, sequence+1 and sequence+2, so after a
				// call at 11 the next free number is 14. Sequence numbers must stay unique and
				// constant so Blazor's diffing matches frames between renders.
				footer.AddAttribute(10, "ChildContent", (RenderFragment)(content => AddTranslate(content, 11, 2739, "ДАЛІ")));
				footer.CloseComponent();
			}));
			builder.CloseComponent();
			builder.AddMarkupContent(14, "\n\n");

			builder.OpenComponent<SectionContent>(15);
			builder.AddComponentParameter(16, "SectionId", ServiceHeader.HeaderServiceLogoSection);
			builder.AddAttribute(17, "ChildContent", (RenderFragment)(logo =>
			{
				logo.OpenComponent<ServiceHeaderLogoDispalyer>(18);
				logo.AddComponentParameter(19, "ClienveldeNix", UtilityPayment);
				logo.AddComponentParameter(20, "ServiceTypeIcon", ServiceTypeIcon);
				logo.CloseComponent();
			}));
			builder.CloseComponent();
			builder.AddMarkupContent(21, "\n\n");

			builder.OpenComponent<SectionContent>(22);
			builder.AddComponentParameter(23, "SectionId", ServiceHeader.HeaderTextBlockSection);
			builder.AddAttribute(24, "ChildContent", (RenderFragment)(header => AddTranslate(header, 25, 2685, "ДЕТАЛІ ПЛАТЕЖУ")));
			builder.CloseComponent();
			builder.AddMarkupContent(28, "\n\n");

			builder.OpenComponent<SectionContent>(29);
			builder.AddComponentParameter(30, "SectionId", ServiceHeader.SubHeaderTextBlockSection);
			builder.AddAttribute(31, "ChildContent", (RenderFragment)(subHeader => subHeader.AddContent(32, ServiceName)));
			builder.CloseComponent();
			builder.AddMarkupContent(33, "\n\n");

			// This section is declared with no child content, so the page puts nothing into the
			// header info block.
			builder.OpenComponent<SectionContent>(34);
			builder.AddComponentParameter(35, "SectionId", ServicePageLayout.HeaderInfoBlockSection);
			builder.CloseComponent();
			builder.AddMarkupContent(36, "\n\n\n\n");

			builder.OpenElement(37, "div");
			builder.AddAttribute(38, "class", "service-page-content-wrapper heigth-690");
			builder.AddAttribute(39, CssScope);

			builder.OpenElement(40, "div");
			builder.AddAttribute(41, "class", "service-page-left-section ");
			builder.AddAttribute(42, CssScope);
			builder.OpenComponent<DetailsInfoDisplayer>(43);
			builder.AddComponentParameter(44, "CssClass", "width-660");
			// The payer data is handed over as a dictionary of label and value pairs for the
			// details list.
			builder.AddComponentParameter(45, "Details", CommunalUtility.PayerInfo);
			builder.CloseComponent();
			builder.AddMarkupContent(46, "\n        ");
			builder.OpenComponent<ProviderInfoDisplayer>(47);
			builder.AddComponentParameter(48, "CssClass", "width-660");
			builder.AddComponentParameter(49, "ProviderMessage", CommunalUtility?.Message);
			builder.CloseComponent();
			builder.CloseElement();
			builder.AddMarkupContent(50, "\n    ");

			builder.OpenElement(51, "div");
			builder.AddAttribute(52, "class", "stack-panel-vertical service-page-right-section");
			builder.AddAttribute(53, CssScope);

			builder.OpenElement(54, "div");
			builder.AddAttribute(55, "class", "stack-panel-vertical top-block");
			builder.AddAttribute(56, CssScope);
			builder.OpenComponent<SumDetailsDisplayer>(57);
			builder.AddComponentParameter(58, "Sum", PaySum);
			builder.AddComponentParameter(59, "SumUid", (int?)2355);
			builder.AddComponentParameter(60, "SumUidDefault", "ЗАРАХОВАНО:");
			builder.AddComponentParameter(61, "CommissionSum", CommissionByPaySum);
			builder.AddComponentParameter(62, "CommissionSumUid", (int?)2356);
			builder.AddComponentParameter(63, "CommissionSumUidDefault", "КОМІСІЯ:");
			builder.AddComponentParameter(64, "TotalSum", PaySumWithCommission);
			builder.AddComponentParameter(65, "TotalSumUid", (int?)2664);
			builder.AddComponentParameter(66, "TotalSumUidDefault", "ДО СПЛАТИ:");
			builder.CloseComponent();
			builder.AddMarkupContent(67, "\n\n            ");

			builder.OpenElement(68, "div");
			builder.AddAttribute(69, "class", "change-sum-card");
			builder.AddAttribute(70, CssScope);
			builder.OpenComponent<GreenSolidButton>(71);
			builder.AddComponentParameter(72, "CssClass", "font-size-32 change-sum-btn");
			builder.AddComponentParameter(73, "OnClickAction", EventCallback.Factory.Create(this, EnterPayAmounntClick));
			builder.AddAttribute(74, "ChildContent", (RenderFragment)(content => AddTranslate(content, 75, 2680, "ЗМІНИТИ СУМУ")));
			builder.CloseComponent();
			// The hint text depends on whether counters exist. The two branches use separate
			// sequence ranges, 78 to 80 and 81 to 83, so the diff treats them as different
			// content.
			if (HasCounters)
			{
				AddTranslate(builder, 78, 2683, "Для перерахунку суми введіть показники лічильника або введіть бажану суму вручну");
			}
			else
			{
				AddTranslate(builder, 81, 2927, "Для перерахунку суми введіть бажану суму вручну");
			}
			builder.CloseElement();
			builder.CloseElement();
			builder.AddMarkupContent(84, "\n\n        ");

			builder.OpenElement(85, "div");
			builder.AddAttribute(86, "class", "stack-panel-vertical bottom-block");
			builder.AddAttribute(87, CssScope);
			if (HasCounters)
			{
				// The warning appears only when counters exist and none is entered, while the
				// counters button appears whenever counters exist.
				if (!CounterEntered)
				{
					builder.OpenElement(88, "div");
					builder.AddAttribute(89, "class", "testimonial-communal-counter-down-image");
					builder.AddAttribute(90, CssScope);
					AddTranslate(builder, 91, 2684, "Показники НЕ введені");
					builder.CloseElement();
				}
				builder.OpenComponent<MainButton>(94);
				builder.AddComponentParameter(95, "CssClass", "btn-base btn-page-size btn-accent-1 counter-big-btn ");
				builder.AddComponentParameter(96, "OnClickAction", EventCallback.Factory.Create(this, EditCounterClick));
				builder.AddAttribute(97, "ChildContent", (RenderFragment)(content => AddTranslate(content, 98, 2707, "ЛІЧИЛЬНИКИ")));
				builder.CloseComponent();
			}
			builder.CloseElement();

			builder.CloseElement();
			builder.CloseElement();
		}

		/// <summary>
		/// Renders a Translate component with the given uid and default text, and uses three
		/// sequence numbers starting at sequence.
		/// </summary>
		private static void AddTranslate(RenderTreeBuilder builder, int sequence, int uid, string defaultValue)
		{
			builder.OpenComponent<Translate>(sequence);
			builder.AddComponentParameter(sequence + 1, "Uid", uid);
			builder.AddComponentParameter(sequence + 2, "DefaultValue", defaultValue);
			builder.CloseComponent();
		}
	}

	public class CommunalDetailsParams : BaseCommunalPageParams
	{
		public CommunalDetailsParams()
		{

		}
	}
}
