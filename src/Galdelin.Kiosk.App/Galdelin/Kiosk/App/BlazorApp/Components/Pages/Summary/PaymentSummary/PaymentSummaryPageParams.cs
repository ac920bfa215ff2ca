/*
 * Carries the list of client payments handed to the payment summary page, on top of the shared
 * page parameters.
 */
namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.Summary.PaymentSummary
{
    using System.Collections.Generic;

    using Galdelin.Kiosk.Common.Interfaces.ClientService;
    using Galdelin.Kiosk.Controls.Context.Data;

    public class PaymentSummaryPageParams : PageParams
    {
        public IList<IClienveldeNix> Payments { get; set; }
    }
}
