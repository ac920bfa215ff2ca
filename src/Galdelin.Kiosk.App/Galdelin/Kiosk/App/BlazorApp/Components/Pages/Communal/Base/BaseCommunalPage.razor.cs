/*
 * Gives communal pages access to the CommunalUtility carried in their page parameters, along with
 * the payment, service data, icon and name derived from it.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Communal.Base.Data;
using Galdelin.Kiosk.Common.Communal;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Data.Model.Services;
using Garvifen.BusinessObjects.CommunalProperties;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.Communal.Base
{
	public class BaseCommunalPage: BaseCommunal
	{
		/// <summary>
		/// Yields null when the page parameters are of another type, so every derived value below
		/// falls back to its default.
		/// </summary>
		protected virtual BaseCommunalPageParams Params => PageParamsBase as BaseCommunalPageParams;
		protected CommunalUtility CommunalUtility => Params?.CommunalUtility;
		protected IClienveldeNix UtilityPayment { get; set; }

		public Service ServiceInfo => UtilityPayment?.ServiceData;
		public ServiceTypeIcon ServiceTypeIcon => CommunalUtility?.ServiceType ?? ServiceTypeIcon.None;
		/// <summary>
		/// Uses the utility's own service name first, and the payment's service name only when that
		/// is null.
		/// </summary>
		public string ServiceName => CommunalUtility?.ServiceName ?? UtilityPayment?.Service?.Name;

		protected override void OnInitialized()
		{
			base.OnInitialized();
			// Uses the utility's own payment service when it has one, and otherwise the page's
			// general client payment.
			UtilityPayment = CommunalUtility?.UtilityService ?? ClienveldeNix;
		}
	}
}
