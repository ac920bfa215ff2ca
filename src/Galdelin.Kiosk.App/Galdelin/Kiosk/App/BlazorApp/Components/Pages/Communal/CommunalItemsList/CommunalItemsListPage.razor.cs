/*
 * Shows a payer's utility bills four per page, keeps the payer's choices in a CommunalInfo shared
 * with the current client payment, and turns the confirmed choice into either one payment or
 * several. On initialization LoadInfo picks where that CommunalInfo comes from: a parent service,
 * a JSON template stored on the payment, or a context saved by an earlier visit. Selecting rows
 * re-renders the page so the totals and the Next button follow the choice. OnNext stores the
 * selection as the communal_template variable and starts validation. A successful
 * ValidationFinished then runs ValidationComplete, which either goes on with the single payment or
 * converts each chosen utility into its own client payment for the multiple-services page.
 * OnBackClickAsync undoes the variables OnNext wrote.
 */
using AutoMapper;
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout.Headers;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Communal.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Communal.Helpers;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Communal.Primitives.CommunalHeaderAccountInfo;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Communal.Primitives.CommunalUtilityItem;
using Galdelin.Kiosk.App.BlazorApp.Helpers;
using Galdelin.Kiosk.App.BlazorApp.Services.Interfaces;
using Galdelin.Kiosk.Common;
using Galdelin.Kiosk.Common.Communal;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.CommonExtentions;
using Galdelin.Kiosk.Controls.Commands;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Processing;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Sections;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Garvifen.BusinessObjects.CommunalProperties;
using Garvifen.BusinessObjects.CommunalProperties.DTO;
using Garvifen.BusinessObjects.Payments;
using Garvifen.BusinessObjects.Validation;
using Utilities.ExtensionHelpers;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.Communal.CommunalItemsList;

/// <summary>
/// Fills the layout's footer, header and info sections, which are declared by ServicePageLayout and
/// ServiceHeader, and renders its own bill list in between.
/// </summary>
[Layout(typeof(ServicePageLayout))]
[Route("/Communal/CommunalItemsList")]
public class CommunalItemsListPage : BaseCommunal
{
    /// <summary>
    /// Maps between the serialized CommunalTemplate and the CommunalInfo the page edits, in both
    /// directions.
    /// </summary>
    [Inject] private IMapper Mapper { get; set; }
    /// <summary>
    /// Creates a client payment for a utility's ServiceId when the template is loaded, and converts
    /// chosen utilities into separate payments on completion.
    /// </summary>
    [Inject] private IClienveldeNixFactory ClienveldeNixFactory { get; set; }
	[Inject] private IPayCommandService PayCommandService { get; set; }

	/// <summary>
	/// Collection of utility services.
	/// </summary>
	private CommunalInfo _communalInfo;
    /// <summary>
    /// Built once in OnInitialized over the current item's utility list, and read in
    /// BuildRenderTree for the visible rows and the state of the paging buttons.
    /// </summary>
    public PagingItems<CommunalUtility> PagingUtilities { get; set; }

	/// <summary>
	/// Passed to PagingItems as the per-page count, so a list of nine utilities is shown over
	/// several screens of up to four rows.
	/// </summary>
	const int ItemsOnPage = 4;

	#region SETTINGS

	/// <summary>
	/// Determines if user should enter period for which he pays communal.
	/// </summary>
	protected bool NeedEnterPeriod { get; private set; }

	/// <summary>
	/// Total sum to pay without commission.
	/// </summary>
	public decimal TotalPaySumWithoutCommission => CommunalUtilityHelper.GetPaySumForCommunal(ClienveldeNix);

	/// <summary>
	/// Total sum to pay include commission.
	/// </summary>
	public decimal TotalPaySum => CommunalUtilityHelper.GetPaySumWithCommissionForCommunal(ClienveldeNix);

	/// <summary>
	/// Total commission sum.
	/// </summary>
	public decimal TotalCommissionSum => CommunalUtilityHelper.GetTotalCommissionSumForCommunal(ClienveldeNix);

	#endregion

	/// <summary>
	/// Determines should we disable next button or not.
	/// </summary>
	protected override bool IsNextButtonDisabled
	{
		// The button is enabled only when at least one utility is chosen, every chosen utility has
		// its counters entered, and, if a period is required, both DateFrom and DateTo are set.
		// For example, with two utilities chosen and counters entered, RequiredEnterPeriod true,
		// DateFrom set and DateTo null, this returns true and the button stays disabled. With no
		// utility chosen it returns true straight away, so the counter and period checks are never
		// reached.
		get
		{
			if (_communalInfo.CommunalUtilities.Any(x => x.UtilityToPay))
			{
				if (_communalInfo.CommunalUtilities.Where(x => x.UtilityToPay).All(x => x.CountersIsEntered))
				{
					if (_communalInfo.RequiredEnterPeriod)
					{
						if (_communalInfo.RequiredEnterPeriod)
						{
							if (_communalInfo.DateFrom != null)
							{
								return _communalInfo.DateTo == null;
							}
						}

						return true;
					}

					return false;
				}
			}

			return true;
		}
	}

	/// <summary>
	/// Determines if we can be verified or not.
	/// </summary>
	public bool CanBeVerified => ClienveldeNixsContext.CanBeVerified;

	/// <summary>
	/// Converts every chosen utility into its own client payment and decides between one payment
	/// and a split into several.
	/// </summary>
	public async Task ValidationComplete()
    {
        // Each chosen utility gets its own conversion task. The call is flagged as part of a
        // multi-service payment and receives the current payment's variables.
        var clienveldeNixsTasks = _communalInfo.CommunalUtilities
            .Where(o => o.UtilityToPay)
            .Select(async o =>
            {
                var clienveldeNixResult = await ClienveldeNixFactory.ConvertCommunalToClientService(o, isSelectedByDefault: true, 
                    PaymentSource.BrowserPaymentClient, variables: ClienveldeNix.Variables.GetAll());

                // Keyed by ServiceId, so that a failed conversion can be told apart from a utility
                // that has no service.
                return new KeyValuePair<int, IClienveldeNix>(o.ServiceId, clienveldeNixResult.Ok);
            });

        // Task.WhenAll runs the conversions at the same time and returns their results in the
        // order of the chosen utilities.
        var convertedCommunalDictionary = (await Task.WhenAll(clienveldeNixsTasks)).ToList();
        
        // A null payment is accepted only for a utility whose ServiceId is 0. Any real service
        // that failed to convert stops the payment and leaves the payer on this page with a
        // message.
        if (convertedCommunalDictionary.Any(x => x.Key != default && x.Value == null))
        {
            Logger.LogWarning("Не всі сервіси конвертовано, не можемо йти на оплату.");
            
            UIManager.ShowInfoMessageBox(1912, 20, true);
            
            return;
        }
        
        var convertedCommunalServices = convertedCommunalDictionary.Select(x => x.Value).ToList();
        
        // When no utility produced its own payment, the current payment is paid as a whole.
        // Example: two chosen utilities with ServiceId 0 both give null, so the whole selection is
        // stored as a template on this payment. An empty selection also passes the All check here.
        if (convertedCommunalServices.All(x => x == null) && ClienveldeNix.IsValid)
        {
            ClienveldeNix.Update("communal_template", GetCurrentCommunalJson(), 
                VariableType.Json);
            
            UIManager.LoadSummaryOrReceivePaymentPage(); 
            
            return;
        }
        
        // Each split payment gets a template built from its own CommunalInfoContext utilities. If
        // that context is null, GetCurrentCommunalJson falls back to the page's whole current
        // selection.
        if (ClienveldeNix.HasVariable("communal_template"))
        {   
            foreach (var convertedCommunal in convertedCommunalServices)
            {
                convertedCommunal?.Update("communal_template", 
                    GetCurrentCommunalJson(convertedCommunal?.CommunalInfoContext?.CommunalUtilities), 
                    VariableType.Json);
            }
        }

        // Keeps the edited info on the original payment before control passes to the
        // multiple-services page.
        ClienveldeNix.CommunalInfoContext = _communalInfo;
        
		await PayCommandService.LoadMultipleServicesPageAsync(convertedCommunalServices);
    }

	/// <summary>
	/// Only a successful result is handled here. It hands over to ValidationComplete and returns
	/// false instead of the base result, and every other outcome goes to the base class.
	/// </summary>
	public override async Task<bool> ValidationFinished(ValidationEventArgs args)
	{
		if (args.ValidateResult)
		{
			await ValidationComplete();

			return false;
		}

		return await base.ValidationFinished(args);
	}

	/// <summary>
	/// The base initialization runs first because LoadInfo reads ClienveldeNix and
	/// ClienveldeNixsContext.
	/// </summary>
	protected override void OnInitialized()
	{
		base.OnInitialized();
		
		LoadInfo();

		// Paging reads the utility list of ClienveldeNixsContext.CurrentItem, which LoadInfo may
		// just have replaced. A null list becomes an empty one so that rendering never meets null.
		PagingUtilities = new PagingItems<CommunalUtility>
			(ClienveldeNixsContext.CurrentItem.CommunalInfoContext.CommunalUtilities ?? new(), ItemsOnPage, this);
	}

	/// <summary>
	/// Picks the CommunalInfo source in order of priority: the parent service's context, then a
	/// fresh load from the template when the payment has no context yet, then the current item's
	/// saved context. A payment flagged with ValidationForCommunalChangeService is pulled out of
	/// the context first and added back as one chosen rest row.
	/// </summary>
	private void LoadInfo()
    {
        IClienveldeNix clientServiceFromCommunal = null;
        
		// The flagged payment is taken out of the payments context and loses its flag, so that it
		// is not handled as a change service a second time when the page is reopened.
		if (ClienveldeNix.HasVariable("ValidationForCommunalChangeService"))
		{
			clientServiceFromCommunal = ClienveldeNix;
			ClienveldeNixsContext.Remove(clientServiceFromCommunal);
			clientServiceFromCommunal.Variables.Remove("ValidationForCommunalChangeService");
		}
		
		// A child payment reuses its parent's CommunalInfo, and the context swaps the child
		// services back to that parent.
		if (ClienveldeNix?.ParentService?.CommunalInfoContext != null)
		{
			var parentService = ClienveldeNix.ParentService;

			_communalInfo = parentService.CommunalInfoContext;
            
			ClienveldeNixsContext.ReplaceChildervicesWithParentService(parentService);      
		}
		else if (ClienveldeNix.CommunalInfoContext == null)
		{
            //Збережено у ClienveldeNix.CommunalInfoContext для швидкого доступу
			_communalInfo = ClienveldeNix.CommunalInfoContext = GetCommunalInfo();
            
			// Marks the freshly loaded payment valid. ValidationComplete needs this to send an
			// unsplit selection straight to the summary page.
			ClienveldeNix.IsValid = true;
		}
		else
		{
			_communalInfo = ClienveldeNixsContext.CurrentItem.CommunalInfoContext;

			// A returning visit clears the fixed price that OnNext set, so the totals are worked
			// out again from the current selection, and marks the payment valid again after Back.
			ClienveldeNix.ClearFixedPrice();
			ClienveldeNix.IsValid = true;
		}
		
		// All earlier service rows are dropped and the rest flag is cleared on the others, so
		// exactly one row holds the change service and it is chosen for payment.
		if (clientServiceFromCommunal != null)
		{
			_communalInfo.CommunalUtilities.RemoveWhere(x => x.IsService);
			_communalInfo.CommunalUtilities.ForEach(x => x.IsRest = false);
			_communalInfo.CommunalUtilities.Add(new()
			{
				UtilityToPay = true,
				Service = clientServiceFromCommunal,
				IsRest = true
			});
		}

		// Falls back to false when no CommunalInfo was obtained, which hides the period button.
		NeedEnterPeriod = _communalInfo?.NeedEnterPeriod ?? false;
	}

	/// <summary>
	/// Builds a CommunalInfo from the current item's communal_template JSON. If that variable is
	/// missing or empty, it returns an empty CommunalInfo.
	/// </summary>
	private CommunalInfo GetCommunalInfo()
	{
		var communalTemplate = ClienveldeNixsContext.CurrentItem.GetValueFor<string>("communal_template");

		if (!string.IsNullOrEmpty(communalTemplate))
		{
			// JSON is read into CommunalTemplate first, and AutoMapper then turns it into the
			// editable CommunalInfo model.
			var testCommunalTemplate = JsonConvert.DeserializeObject<CommunalTemplate>(communalTemplate);

			var communalInfo = Mapper.Map<CommunalInfo>(testCommunalTemplate);

			communalInfo?.CommunalUtilities?.ForEach(x =>
            {
                // Rows with a positive amount start out chosen: a PayAmount of 141.12 is chosen,
                // while 0 is not.
                x.UtilityToPay = x.PayAmount > 0;
                
                if (x.ServiceId != 0)
                {
                    // The service is created synchronously, one per row, and only the Ok value is
                    // kept. It stays null when creation fails or ServiceId is 0.
                    x.UtilityService = ClienveldeNixFactory.CreateAsync(x.ServiceId, Token).Result.Ok;
                }
            });

			return communalInfo;
		}

		return new();
	}

	#region Methods

	/// <summary>
	/// Saves the selection and starts validation. The pay button calls this only while
	/// IsNextButtonDisabled is false.
	/// </summary>
	Task OnNext()
	{
		ClienveldeNixsContext.IsMultiService = true;
		// The fixed price is the total without commission. Commission is shown separately on the
		// commission and pay buttons.
		ClienveldeNix.SetFixedPrice(TotalPaySumWithoutCommission);
		// The template and the CommunalValidated flag are written before BeginValidate, so the
		// validation step sees the current selection.
		ClienveldeNix.Update("communal_template", GetCurrentCommunalJson(), VariableType.Json);
		ClienveldeNix.Update("CommunalValidated", true);
		RequisitesValidator.BeginValidate(
            new ValidationParam("communal_properties_validation") { ShowValidationScreen = true });

		return Task.CompletedTask;
    }

    /// <summary>
    /// Undoes what OnNext wrote and marks the payment invalid. The CommunalInfo stays on the
    /// payment, so a later visit takes LoadInfo's branch for a saved context.
    /// </summary>
    async Task OnBackClickAsync()
    {
        ClienveldeNix.CommunalInfoContext = _communalInfo;
        
        ClienveldeNix.Remove("communal_template");
        ClienveldeNix.Remove("CommunalValidated");
        
        ClienveldeNix.IsValid = false;
        
        UIManager.NavigateBack();
    }

    /// <summary>
    /// The event arguments are not used. The re-render on the UI thread alone updates the totals
    /// and the Next button for the new selection.
    /// </summary>
    async Task OnCommunalUtilitySelected((bool Shown, CommunalUtility CommunalUtility) args)
    {
        await InvokeOnUiAsync(() => StateHasChanged());
    }

	/// <summary>
	/// With no list passed in, serializes the utilities chosen for payment together with those
	/// marked AlwaysSend. The payer infos and the ConvertToClientServices setting are always copied
	/// from the page's info, and the result is mapped to CommunalTemplate before serialization.
	/// </summary>
	private string GetCurrentCommunalJson(List<CommunalUtility> utilities = null)
    {
        List<CommunalUtility> communalUtilities = utilities ??
	        _communalInfo.CommunalUtilities.Where(o => o.UtilityToPay || o.AlwaysSend).ToList();
        
        var communalInfo = new CommunalInfo
        {
	        ConvertToClientServices =  _communalInfo.ConvertToClientServices,
            PayerInfos = _communalInfo.PayerInfos,
            CommunalUtilities = communalUtilities,
        };
        
        var communalTemplate = Mapper.Map<CommunalTemplate>(communalInfo);

        return JsonConvert.SerializeObject(communalTemplate);
    }

    #endregion

    #region Render

    /// <summary>
    /// Sequence numbers are fixed literals, as Blazor diffing needs. Rows in the item loop share
    /// the same numbers and are told apart by their position.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SectionContent>(0);
        builder.AddComponentParameter(1, "SectionId", ServicePageLayout.FooterButtonsSection);
        // The footer holds Back, Home, a commission button that opens the commission popup, and a
        // pay button showing TotalPaySum. The pay button is disabled by the same rule as
        // IsNextButtonDisabled.
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(footer =>
        {
            footer.OpenComponent<BackButton>(3);
            footer.AddComponentParameter(4, "OnClickAction", EventCallback.Factory.Create(this, OnBackClickAsync));
            footer.CloseComponent();
            footer.AddMarkupContent(5, "\n    ");
            footer.OpenComponent<HomeIconButton>(6);
            footer.CloseComponent();
            footer.AddMarkupContent(7, "\n    ");
            footer.OpenComponent<MainButton>(8);
            footer.AddComponentParameter(9, "CssClass", "btn-base btn-page-size btn-secondary-2-border-transparent");
            footer.AddComponentParameter(10, "OnClickAction", EventCallback.Factory.Create(this,
                new Action(() => UIManager.ShowComnunalCommissionPopup(_communalInfo, false))));
            footer.AddAttribute(11, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<Translate>(12);
                content.AddComponentParameter(13, "Uid", 2715);
                content.AddComponentParameter(14, "DefaultValue", "КОМІСІЯ {0:C} ₴");
                content.AddComponentParameter(15, "FormatParam", TotalCommissionSum);
                content.CloseComponent();
            }));
            footer.CloseComponent();
            footer.AddMarkupContent(16, "\n    ");
            footer.OpenComponent<GreenSolidButton>(17);
            footer.AddComponentParameter(18, "CssClass", "font-size-32 btn-next-big-margin-default");
            // Read on every render, so it reflects the selection after each re-render triggered by
            // a row selection.
            footer.AddComponentParameter(19, "Disabled", IsNextButtonDisabled);
            footer.AddComponentParameter(20, "OnClickAction", EventCallback.Factory.Create(this, OnNext));
            footer.AddAttribute(21, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<Translate>(22);
                content.AddComponentParameter(23, "Uid", 2714);
                content.AddComponentParameter(24, "DefaultValue", "СПЛАТИТИ {0:C} ₴");
                content.AddComponentParameter(25, "FormatParam", TotalPaySum);
                content.CloseComponent();
            }));
            footer.CloseComponent();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(26, "\n\n");

        builder.OpenComponent<SectionContent>(27);
        builder.AddComponentParameter(28, "SectionId", ServiceHeader.HeaderTextBlockSection);
        builder.AddAttribute(29, "ChildContent", (RenderFragment)(header =>
        {
            header.OpenComponent<Translate>(30);
            header.AddComponentParameter(31, "Uid", 2692);
            header.AddComponentParameter(32, "DefaultValue", "ВИБІР ПЛАТЕЖІВ");
            header.CloseComponent();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(33, "\n\n");

        builder.OpenComponent<SectionContent>(34);
        builder.AddComponentParameter(35, "SectionId", ServicePageLayout.HeaderInfoBlockSection);
        builder.AddAttribute(36, "ChildContent", (RenderFragment)(info =>
        {
            info.OpenComponent<CommunalHeaderAccountInfoDisplayer>(37);
            info.AddComponentParameter(38, "PayerInfos",
                _communalInfo.PayerInfos?.Take(3).ToList());
            info.CloseComponent();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(39, "\n\n\n");

        builder.OpenElement(40, "div");
        builder.AddAttribute(41, "class", "service-page-content-wrapper stack-panel-vertical");
        builder.AddAttribute(42, "b-lxur9twris");

        builder.OpenElement(43, "div");
        builder.AddAttribute(44, "class", "stack-panel-vertical item-block");
        builder.AddAttribute(45, "b-lxur9twris");

        builder.OpenElement(46, "div");
        builder.AddAttribute(47, "class", "stack-panel-horizontal header-selector");
        builder.AddAttribute(48, "b-lxur9twris");

        builder.OpenElement(49, "div");
        builder.AddAttribute(50, "class", "stack-panel-horizontal select-block");
        builder.AddAttribute(51, "b-lxur9twris");
        builder.AddMarkupContent(52, "<div class=\"arrow-down-bold-img\" b-lxur9twris></div>\n                ");
        builder.OpenComponent<Translate>(53);
        builder.AddComponentParameter(54, "CssClass", "select-column-text segoe-print truncate");
        builder.AddComponentParameter(55, "Uid", 2687);
        builder.AddComponentParameter(56, "DefaultValue", "ОБЕРІТЬ, ЩОБ СПЛАТИТИ");
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(57, "\n            ");

        builder.OpenComponent<Translate>(58);
        builder.AddComponentParameter(59, "CssClass", "counter-column-text truncate");
        builder.AddComponentParameter(60, "Uid", 2688);
        builder.AddComponentParameter(61, "DefaultValue", "ЛІЧИЛЬНИК");
        builder.CloseComponent();
        builder.AddMarkupContent(62, "\n            ");

        builder.OpenComponent<Translate>(63);
        builder.AddComponentParameter(64, "CssClass", "debt-comumn-text truncate");
        builder.AddComponentParameter(65, "Uid", 2689);
        builder.AddComponentParameter(66, "DefaultValue", "БОРГ, грн");
        builder.CloseComponent();
        builder.AddMarkupContent(67, "\n            ");

        builder.OpenComponent<Translate>(68);
        builder.AddComponentParameter(69, "CssClass", "pay-sum-comumn-text truncate");
        builder.AddComponentParameter(70, "Uid", 2690);
        builder.AddComponentParameter(71, "DefaultValue", "ДО СПЛАТИ, ГРН:");
        builder.CloseComponent();
        builder.AddMarkupContent(72, "\n            ");

        builder.OpenComponent<Translate>(73);
        builder.AddComponentParameter(74, "CssClass", "details-column-text truncate");
        builder.AddComponentParameter(75, "Uid", 2691);
        builder.AddComponentParameter(76, "DefaultValue", "ДЕТАЛІ:");
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(77, "\n\n        ");

        builder.OpenElement(78, "section");
        builder.AddAttribute(79, "class", "items-container");
        builder.AddAttribute(80, "b-lxur9twris");
        // Only the current page's items are rendered, and each row reports selection changes back
        // to OnCommunalUtilitySelected.
        foreach (var utility in PagingUtilities.Items)
        {
            builder.OpenComponent<CommunalUtilityDispalyer>(81);
            builder.AddComponentParameter(82, "CommunalUtility", utility);
            builder.AddComponentParameter(83, "OnSelected",
                EventCallback.Factory.Create<(bool, CommunalUtility)>(this, OnCommunalUtilitySelected));
            builder.CloseComponent();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(84, "\n\n    ");

        builder.OpenElement(85, "div");
        builder.AddAttribute(86, "class", "footer-container");
        builder.AddAttribute(87, "b-lxur9twris");
        // The payer gets the period-entry button when the period must be entered, and otherwise a
        // commission hint label.
        if (NeedEnterPeriod)
        {
            builder.OpenComponent<MainButton>(88);
            builder.AddComponentParameter(89, "CssClass",
                CssHelper.Combine("btn-base btn-accent-1 btn-left-image communal-period-enter-btn",
                    CssHelper.HidenIfFalse(NeedEnterPeriod)));
            builder.AddComponentParameter(90, "OnClickAction", EventCallback.Factory.Create(this,
                new Action(() => UIManager.ShowPeriodEnterPopup(_communalInfo, false))));
            builder.AddAttribute(91, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<Translate>(92);
                content.AddComponentParameter(93, "Uid", 2792);
                content.AddComponentParameter(94, "DefaultValue", "ПЕРІОД ОПЛАТИ");
                content.CloseComponent();
            }));
            builder.CloseComponent();
        }
        else
        {
            builder.OpenElement(95, "div");
            builder.AddAttribute(96, "class", "commission-label-container");
            builder.AddAttribute(97, "b-lxur9twris");
            builder.OpenElement(98, "div");
            builder.AddAttribute(99, "class", "commission-label segoe-print");
            builder.AddAttribute(100, "b-lxur9twris");
            builder.OpenComponent<Translate>(101);
            builder.AddComponentParameter(102, "Uid", 2694);
            builder.AddComponentParameter(103, "DefaultValue", "Детальну інформацію по комісію дивіться тут");
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(104, "\n                <div class=\"base-logo-image arrow-right-down-green-img\" b-lxur9twris></div>");
            builder.CloseElement();
        }

        builder.OpenElement(105, "div");
        builder.AddAttribute(106, "class", "stack-panel-horizontal paging-btns");
        builder.AddAttribute(107, "b-lxur9twris");
        builder.OpenComponent<MainButton>(108);
        builder.AddComponentParameter(109, "CssClass", "btn-base paging-communal-button paging-up-communal-button btn-paging-communal-up-image");
        // Paging moves through commands on PagingUtilities, and each button is disabled at its end
        // of the list.
        builder.AddComponentParameter(110, "Command", PagingUtilities.PreviousCommand);
        builder.AddComponentParameter(111, "Disabled", !PagingUtilities.CanPrevious);
        builder.CloseComponent();
        builder.AddMarkupContent(112, "\n            ");
        builder.OpenComponent<MainButton>(113);
        builder.AddComponentParameter(114, "CssClass", "btn-base paging-communal-button paging-down-communal-button btn-paging-communal-down-image");
        builder.AddComponentParameter(115, "Command", PagingUtilities.NextCommand);
        builder.AddComponentParameter(116, "Disabled", !PagingUtilities.CanNext);
        builder.CloseComponent();
        builder.CloseElement();

        // The verification hint shows two limits: PayMax after "from" and PayMaxVerified after
        // "to", both formatted as whole currency amounts.
        if (CanBeVerified)
        {
            builder.OpenElement(117, "div");
            builder.AddAttribute(118, "class", "testimonial-primary-5-next-image testimonial-next-step");
            builder.AddAttribute(119, "b-lxur9twris");
            builder.OpenElement(120, "div");
            builder.AddAttribute(121, "class", "next-step-message");
            builder.AddAttribute(122, "b-lxur9twris");

            builder.OpenComponent<Translate>(123);
            builder.AddComponentParameter(124, "Uid", 2347);
            builder.AddComponentParameter(125, "DefaultValue", "Щоб сплатити");
            builder.CloseComponent();
            builder.AddMarkupContent(126, "\n                    ");

            builder.OpenComponent<Translate>(127);
            builder.AddComponentParameter(128, "Uid", 2547);
            builder.AddComponentParameter(129, "DefaultValue", "від {0:C0}₴");
            builder.AddComponentParameter(130, "FormatParam", ClienveldeNix.ServiceData.PayMax);
            builder.AddComponentParameter(131, "CssClass", "amount-testimonial-color");
            builder.CloseComponent();
            builder.AddMarkupContent(132, "\n                    ");

            builder.OpenComponent<Translate>(133);
            builder.AddComponentParameter(134, "Uid", 2548);
            builder.AddComponentParameter(135, "DefaultValue", "до {0:C0}₴");
            builder.AddComponentParameter(136, "FormatParam", ClienveldeNix.ServiceData.PayMaxVerified);
            builder.AddComponentParameter(137, "CssClass", "amount-testimonial-color");
            builder.CloseComponent();
            builder.AddMarkupContent(138, "\n                    ");

            builder.OpenComponent<Translate>(139);
            builder.AddComponentParameter(140, "Uid", 2349);
            builder.AddComponentParameter(141, "DefaultValue", "потрібно буде пройти авторизацію");
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    #endregion

    #region test

    /// <summary>
    /// Builds a new sample CommunalInfo on every read.
    /// </summary>
    CommunalInfo TestCommunalInfo => GetTestValue();

    #region CommunalUtilityItems
    
    /// <summary>
    /// An expression-bodied property, so each read returns a new object. Counter 1 is the only one
    /// whose pay sum can be edited.
    /// </summary>
    public CommunalUtility communalUtility => new()
    {   
        ServiceId = 6,
        ServiceName = "ТОВ “Прикладенергозбут” м. Прикладне ЦОК, ЕЛЕКТРОПОСТАЧАННЯ",
        PersonalAccountNumber = "123456789111315178-20",
        Debt = (decimal)141.12,
        PayAmount = (decimal)141.12,
        Message = "Інформація від постачальника  ТОВ “Прикладенергозбут” м. Прикладне ЦОК, ЕЛЕКТРОПОСТАЧАННЯ",
        HeaderText = "ЕЛЕКТРОПОСТАЧАННЯ",
        ServiceType = ServiceTypeIcon.Electricity,
        Counters = new()
        {
            new Counter()
            {
                // Counters 3 and 4 have no tariff and no counter type.
                Id = 1,
                CounterType = CounterType.Peak,
                Name = "1 Зона",
                PreviousIndicators = 11545,
                PaySum = 300,
                AllowPaySumEdit = true,
                Tariff = (decimal)18.25
            },
            new Counter()
            {
                Id = 2,
                CounterType = CounterType.Shoulder,
                Name = "2 Зона",
                PreviousIndicators = 1,
                PaySum = 300,
                Tariff = (decimal)18.25
            },
            new Counter()
            {
                Id = 3,
                CounterType = CounterType.None,
                Name = "2 Зона",
                PreviousIndicators = 5,
                PaySum = 125,
            },
            new Counter()
            {
                Id = 4,
                CounterType = CounterType.None,
                Name = "2 Зона",
                PreviousIndicators = 5,
                PaySum = 125,
            }
        },
        PayerInfo = new()
        {
            { "Планик:", "Петренко Петро Петрович" },
            { "Адреса:", "вул. Прикладна, буд. 1, кв. 1" },
            { "Субсидії:", $"150.76 ₴" }
        }
    };

    /// <summary>
    /// A field, so the same instance is used every time it is referenced. In GetTestValue its three
    /// list entries point to one object, and changes made through one entry show in the others.
    /// </summary>
    CommunalUtility communalUtility1 = new()
    {
        ServiceId = 6,
        ServiceName = "Прикладводоканал КП(від населення)",
        PersonalAccountNumber = "0001234560",
        Debt = (decimal)141.12,
        PayAmount = (decimal)141.12,
        Message = "Інформація від постачальника Прикладводоканал КП(від населення)",
        HeaderText = "ВОДОПОСТАЧАННЯ",
        ServiceType = ServiceTypeIcon.WaterSupply,
        Counters = new()
        {
            new Counter()
            {
                // Only the cold-water counter allows its pay sum to be edited.
                Id = 1,
                CounterType = CounterType.Cold,
                Name = "Холодна",
                PreviousIndicators = 11545,
                PaySum = 300,
                AllowPaySumEdit = true,
                Tariff = (decimal)18.25
            },
            new Counter()
            {
                Id = 2,
                CounterType = CounterType.Hot,
                Name = "Тепла",
                PreviousIndicators = 11545,
                PaySum = 300,
                Tariff = (decimal)18.25
            },
            new Counter()
            {
                Id = 3,
                CounterType = CounterType.None,
                Name = "Загальний",
                PreviousIndicators = 5,
                PaySum = 125,
            }
        },
        PayerInfo = new()
        {
            { "Планик:", "Петренко Петро Петрович" },
            { "Адреса:", "вул. Прикладна, буд. 1, кв. 1" },
            { "Субсидії:", $"150.76 ₴" }
        }
    };

    /// <summary>
    /// Has PayAmountRequired set but no PayAmount. When loaded through GetCommunalInfo, a row like
    /// this would start unselected, because its amount is not positive.
    /// </summary>
    public CommunalUtility communalUtility2 => new()
    {
        ServiceId = 6,
        ServiceName = "ТОВ \"ТЕСТОВИЙ ПЕРЕВІЗНИК\"",
        PersonalAccountNumber = "123456",
        Debt = (decimal)141.12,
        PayAmountRequired = true,
        Message = "Інформація від постачальника ТОВ \"ТЕСТОВИЙ ПЕРЕВІЗНИК\"",
        ServiceType = ServiceTypeIcon.Heating,
        PayerInfo = new()
        {
            { "Планик:", "Петренко Петро Петрович" },
            { "Адреса:", "вул. Прикладна, буд. 1, кв. 1" },
            { "Субсидії:", $"150.76 ₴" }
        }
    };

	/// <summary>
	/// No ServiceId is set, so it stays 0. Such a row gets no UtilityService in GetCommunalInfo and
	/// cannot block ValidationComplete even when its conversion gives null.
	/// </summary>
	CommunalUtility communalUtility3 = new()
	{
		ServiceName = "ТОВ \"ДЕМО ОБСЛУГОВУВАННЯ\" ПОСЛУГИ КОМУНАЛЬНОГО ПІДПРИЄМСТВА",
		PersonalAccountNumber = "123456",
		Debt = (decimal)000.00,
		PayAmount = 150,
		Message = "Інформація від постачальника ТОВ \"ТЕСТОВИЙ ПЕРЕВІЗНИК\"",
		ServiceType = ServiceTypeIcon.CommunalServices,
		PayerInfo = new()
		{
            { "Планик:", "Петренко Петро Петрович" },
            { "Адреса:", "вул. Прикладна, буд. 1, кв. 1" },
            { "Субсидії:", $"150.76 ₴" }
        }
    };
    #endregion

    List<PayerInfo> _payerInfosRaw = new()
    {
        new PayerInfo()
        {
            // Each sample entry sets either an icon or a Uid label, together with a value.
            Icon = PayerInfoIcon.Person,
            Value = "Коваленко А.Б."
        },
        new PayerInfo()
        {
            Uid = "O.р.:",
            Value = "123456"
        },
        new PayerInfo()
        {
            Icon = PayerInfoIcon.Address,
            Value = "м. Прикладне, вул. Тестова 1, кв. 2"
        },
    };

    /// <summary>
    /// Nine rows made from three samples repeated three times. With four rows per page this spans
    /// three pages, and NeedEnterPeriod true makes the period button appear.
    /// </summary>
    CommunalInfo GetTestValue()
    {
        return new CommunalInfo()
        {
            CommunalUtilities = new()
            {
                communalUtility,
                communalUtility1,
                communalUtility2,
                communalUtility,
                communalUtility1,
                communalUtility2,
                communalUtility,
                communalUtility1,
                communalUtility2,
            },
            PayerInfos = _payerInfosRaw,
            NeedEnterPeriod = true,
            ConvertToClientServices = true
        };
    }


    #endregion
}
