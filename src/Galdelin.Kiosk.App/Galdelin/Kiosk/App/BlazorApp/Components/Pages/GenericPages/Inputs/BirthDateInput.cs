/*
 * Birth date entered as separate year, month and day parts. Each setter silently ignores
 * out-of-range values, keeping the old part and raising no notification. The month length and the
 * allowed date window are checked only when IsInputComplete is read.
 */
namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Inputs;
public class BirthDateInput : BaseInput
{
    private int? _year;
    public int? Year
    {
        get
        {
            return _year;
        }
        set
        {
            // A null value fails both comparisons, so null is always accepted and clears the year;
            // the same holds for Month and Day.
            if (value < 1900)
            {
                return;
            }

            if (value > DateTime.Now.Year)
            {
                return;
            }
            _year = value;
            OnPropertyChanged();
        }
    }

    private int? _month;
    public int? Month
    {
        get { return _month; }
        set
        {
            if (value < 1)
            {
                return;
            }

            if (value > 12)
            {
                return;
            }
            _month = value;
            OnPropertyChanged();
        }
    }

    private int? _day;
    public int? Day
    {
        get { return _day; }
        set
        {
            if (value < 1)
            {
                return;
            }

            if (value > 31)
            {
                return;
            }
            _day = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Both bounds are recomputed from the current clock on every read.
    /// </summary>
    public DateTime? MaxDate => DateTime.Now;
    public DateTime? MinDate => DateTime.Now.AddYears(-150);

    public override bool IsInputComplete
    {
        get
        {
            if (!Year.HasValue)
            {
                return false;
            }

            if (!Month.HasValue)
            {
                return false;
            }

            if (!Day.HasValue)
            {
                return false;
            }

            // The Day setter only limits Day to 1..31, so day 30 in February fails here before the
            // DateTime constructor could throw.
            if (Day.Value > DateTime.DaysInMonth(Year.Value, Month.Value))
            {
                return false;
            }

            // The built date has no time part, so a birth date of today is still not after
            // MaxDate.
            DateTime value = new DateTime(Year.Value, Month.Value, Day.Value);
            if (MaxDate != null)
            {
                if (value > MaxDate.Value)
                {
                    return false;
                }
            }

            if (MinDate != null)
            {
                if (value < MinDate.Value)
                {
                    return false;
                }
            }
            return true;
        }
    }

    public override bool HasValue => Year.HasValue && Month.HasValue && Day.HasValue;

}
