/*
 * Page parameters that carry the data for a value-selection screen.
 */
using Galdelin.Kiosk.Controls.Context.Data;
using Garvifen.BusinessObjects.CommunalProperties;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.Communal.Base.Data
{
	public class BaseSelectValuePageParams: PageParams
	{
		/// <summary>
		/// When this is null, BaseSelectValuePage uses its own empty default.
		/// </summary>
		public SelectValuePageData SelectValuePageData { get; set; }

	}
}
