/*
 * One meter on a utility bill: its kind and name, the previous reading the provider knows and the
 * current one the client enters, the tariff and the sum to pay for it. A reading counts as entered
 * once it is above zero and not below the previous one; the difference is what was used. A change
 * of the reading or of the sum is reported to the card that shows the counter.
 */
using System.ComponentModel;

namespace Garvifen.BusinessObjects.CommunalProperties
{
    public class Counter : INotifyPropertyChanged
    {
        public int Id { get; set; }

        public CounterType CounterType { get; set; }

        public string Name { get; set; }

        public decimal PreviousIndicators { get; set; }

        private decimal _currentIndicators;
        private decimal? _paySum;

        public event PropertyChangedEventHandler PropertyChanged;

        public decimal CurrentIndicators
        {
            get => _currentIndicators;
            set { _currentIndicators = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CurrentIndicators))); }
        }

        public decimal? Tariff { get; set; }

        public decimal? PaySum
        {
            get => _paySum;
            set { _paySum = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(PaySum))); }
        }

        public bool AllowPaySumEdit { get; set; }

        public decimal DifferenceInIndicators => CurrentIndicators - PreviousIndicators;

        public bool IsEntered => CurrentIndicators > 0 && CurrentIndicators >= PreviousIndicators;
    }
}
