/*
 * One commission rule as plain data; the amount range, rate and sum are nullable, so any of them
 * may be unset.
 */
using Galdelin.Kiosk.Data.BusinessObjects.KioskServerProvider;

namespace Galdelin.Kiosk.App.Models
{
    public class CommissionDto
    {
        public int Id { get; set; }
        public decimal? AmountFrom { get; set; }
        public decimal? AmountTo { get; set; }
        public decimal? Rate { get; set; }
        public decimal? Sum { get; set; }
    }
}
