/*
 * Base for screens where the customer picks one value from a list. It takes the list from the page
 * parameters, wraps each value with the shared input icon, and pages the results five at a time.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons.SelectLiveValue;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Communal.Base.Data;
using Galdelin.Kiosk.App.BlazorApp.Helpers;
using Galdelin.Kiosk.Data.Model;
using Garvifen.BusinessObjects.CommunalProperties;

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
			// Falls back to the default empty data when the parameters are missing or carry no
			// data.
			InitPage(Params?.SelectValuePageData ?? _selectValuePageData);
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
		/// Does nothing by default. Derived pages override it to act on the chosen value.
		/// </summary>
		public virtual Task OnSelectValue(SelectValueData data)
		{
			return Task.CompletedTask;
		}
	}
}
