/*
 * One meter on a utility bill: its kind and name, the previous reading the provider knows and the
 * current one the client enters, the tariff and the sum to pay for it. A reading counts as entered
 * once it is above zero and not below the previous one; the difference is what was used.
 */
namespace Garvifen.BusinessObjects.CommunalProperties
{
    public class Counter
    {
        public int Id { get; set; }

        public CounterType CounterType { get; set; }

        public string Name { get; set; }

        public decimal PreviousIndicators { get; set; }

        public decimal CurrentIndicators { get; set; }

        public decimal? Tariff { get; set; }

        public decimal? PaySum { get; set; }

        public bool AllowPaySumEdit { get; set; }

        public decimal DifferenceInIndicators => CurrentIndicators - PreviousIndicators;

        public bool IsEntered => CurrentIndicators > 0 && CurrentIndicators >= PreviousIndicators;
    }
}
