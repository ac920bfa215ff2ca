/*
 * Base for screens where the customer picks one value from a list. It takes the list from the page
 * parameters (or the server's template on the payment), wraps each value with the shared input
 * icon, and pages the results five at a time. A value chosen goes to the server with the payment.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons.SelectLiveValue;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Communal.Base.Data;
using Galdelin.Kiosk.App.BlazorApp.Helpers;
using Galdelin.Kiosk.CommonExtentions;
using Galdelin.Kiosk.Data.Model;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.CommunalProperties;
using Newtonsoft.Json;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.Communal.Base
{
	public class BaseSelectValuePage: BaseCommunal
	{
		protected BaseSelectValuePageParams Params => PageParamsBase as BaseSelectValuePageParams;
		/// <summary>
		/// This empty instance is the fallback when no parameters arrive, so the list starts empty
		/// instead of null.
		/// </summary>
		protected SelectValuePageData _selectValuePageData = new SelectValuePageData();
		public PagingItems<SelectValueData> PagingItems { get; set; }

		protected override void OnInitialized()
		{
			base.OnInitialized();
			// Without data in the parameters (the page the validation leads to), the list is the
			// server's template on the payment, or the one kept once a value was chosen (a way back
			// to this page); with neither, the default empty data.
			var template = ClienveldeNix.GetValueFor(ValidationDataKey.CommunalSelectValuePageTemplate,
				ClienveldeNix.GetValueFor<string>(GlobalConstants.CommunalSelectValuePageTemplateHistory));
			InitPage(Params?.SelectValuePageData ?? (template is null ? null : JsonConvert.DeserializeObject<SelectValuePageData>(template)) ?? _selectValuePageData);
		}

		protected virtual void InitPage(SelectValuePageData selectValuePageData)
		{
			_selectValuePageData = selectValuePageData;

			// Each raw value becomes a SelectValueData with the page's shared InputIcon. A null
			// data object or a null value list gives an empty collection.
			var valuesDate = _selectValuePageData?.SelectValues?.Select(x => new SelectValueData() { InputIcon = _selectValuePageData.InputIcon, Value = x }) ?? [];
			PagingItems = new PagingItems<SelectValueData>(valuesDate, 5, this);
		}

		/// <summary>
		/// The chosen value goes into the payment and the server validates the payment again, as
		/// after the account's entry. The template moves to its history, so that validation leads
		/// on past this page unless the server sends a template again.
		/// </summary>
		public virtual Task OnSelectValue(SelectValueData data)
		{
			ClienveldeNix.UpdateUserInput(ValidationDataKey.CommunalSelectedValueData, JsonConvert.SerializeObject(data.Value));
			ClienveldeNix.Update(GlobalConstants.CommunalSelectValuePageTemplateHistory, JsonConvert.SerializeObject(_selectValuePageData));
			ClienveldeNix.Remove(ValidationDataKey.CommunalSelectValuePageTemplate);
			RequisitesValidator.BeginValidate();
			return Task.CompletedTask;
		}
	}
}
