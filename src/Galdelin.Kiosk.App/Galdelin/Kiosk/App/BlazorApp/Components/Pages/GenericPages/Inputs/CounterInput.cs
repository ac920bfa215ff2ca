/*
 * One meter's previous and current readings. Each setter raises its own change plus Delta and
 * IsInputComplete, because both derived properties are computed from the two readings and bound
 * views would otherwise show stale values.
 */
namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Inputs;
public class CounterInput : BaseInput
{
    public string Number { get; set; }

    private decimal? _currentValue;
    public decimal? CurrentValue
    {
        get { return _currentValue; }
        set
        {
            _currentValue = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(Delta));
            OnPropertyChanged(nameof(IsInputComplete));
        }
    }

    private decimal? _previousValue;
    public decimal? PreviousValue
    {
        get { return _previousValue; }
        set
        {
            _previousValue = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(Delta));
            OnPropertyChanged(nameof(IsInputComplete));
        }
    }

    public decimal? Delta
    {
        get
        {
            var current = CurrentValue;
            var previous = PreviousValue;
            // Delta is null until both readings are set; for example, previous 120.5 and current
            // 135.75 give 15.25.
            if ((current == null) || (previous == null))
            {
                return null;
            }
            return current - previous;
        }
    }

    public override bool IsInputComplete
    {
        get
        {
            if (CurrentValue == null) return false;
            if (PreviousValue == null) return false;
            return true;
        }
    }

    public override bool HasValue
    {
        get
        {
            // A single entered reading counts as a value even though input is not yet complete.
            if (CurrentValue == null && PreviousValue == null) return false;
            return true;
        }
    }
}
