/*
 * Page parameters that carry a CommunalUtility to the communal screens. The utility can be given
 * in the constructor or set later.
 */
using Galdelin.Kiosk.Common.Communal;
using Galdelin.Kiosk.Controls.Context.Data;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.Communal.Base.Data
{
	public class BaseCommunalPageParams: PageParams
	{
		public BaseCommunalPageParams()
		{

		}

		/// <summary>
		/// Used when navigating with a known utility. The parameterless constructor leaves
		/// CommunalUtility null.
		/// </summary>
		public BaseCommunalPageParams(CommunalUtility communalUtility)
		{
			CommunalUtility = communalUtility;
		}

		public CommunalUtility CommunalUtility { get; set; }
	}
}
