/*
 * Plain data for the screens about one client payment: cash and pay minimums and maximums, display
 * text, its commission list, and the cash, commission and pay totals, with no logic.
 */
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Data.BusinessObjects.KioskServerProvider;
using Galdelin.Kiosk.ExtentionMethods;

namespace Galdelin.Kiosk.App.Models
{
    public class ClienveldeNixDto
    {
        public decimal CashMin { get; set; }
        public decimal CashMax { get; set; }
        public decimal PayMin { get; set; }
        public decimal PayMax { get; set; }

        public string? DisplayData { get; set; }
        public IEnumerable<CommissionDto>? Commissions { get; set; }

        public decimal TotalCashSum { get; set; }
        public decimal TotalCommSum { get; set; }
        public decimal TotalPaySum { get; set; }
    }
}
