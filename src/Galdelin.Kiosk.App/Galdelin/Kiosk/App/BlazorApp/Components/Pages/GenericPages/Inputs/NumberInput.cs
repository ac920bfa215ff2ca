/*
 * Numeric amount with optional inclusive bounds; setting Value also raises IsInputComplete, which
 * is recomputed from the bounds on each read.
 */
using Garvifen.BusinessObjects.Enums;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Inputs;
public class NumberInput : BaseInput
{
    private decimal? _value;
    public decimal? Value
    {
        get { return _value; }
        set
        {
            _value = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(IsInputComplete));
        }
    }

    public decimal? MaxSum { get; set; }
    public decimal? MinSum { get; set; }

    public override bool IsInputComplete
    {
        get
        {
            if(Value == null)
            {
                return false;
            }

            // Bounds are inclusive: with MinSum 10 and MaxSum 500, both 10 and 500 complete the
            // field, while 9.99 and 500.01 do not.
            if (MaxSum != null)
            {
                if (Value > MaxSum.Value)
                {
                    return false;
                }
            }

            if (MinSum != null)
            {
                if (Value < MinSum.Value)
                {
                    return false;
                }
            }
            return true;
        }
    }
    public override bool HasValue => Value != null;
}
