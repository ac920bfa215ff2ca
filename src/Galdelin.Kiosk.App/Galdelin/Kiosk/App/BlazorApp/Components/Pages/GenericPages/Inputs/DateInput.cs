/*
 * Date kept as text in dd.MM.yyyy form, with DateValue as its parsed view. Completeness is
 * computed on each read from the parsed date and the optional inclusive bounds, and setting Date
 * also raises IsInputComplete.
 */
using System;
using System.Globalization;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Inputs;
public class DateInput : BaseInput
{
    private string _date;
    /// <summary>
    /// Строка вида dd.MM.yyyy
    /// </summary>
    public string Date
    {
        get { return _date; }
        set
        {
            _date = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(IsInputComplete));
        }
    }

    /// <summary>
    /// Значение введённой даты
    /// </summary>
    public DateTime? DateValue
    {
        get
        {
            // Parsing is exact and culture-invariant, so text with a one-digit day or month, or
            // any partial entry, gives null and the field counts as having no value.
            bool success = DateTime.TryParseExact(Date,
                "dd.MM.yyyy",
                CultureInfo.InvariantCulture,
                DateTimeStyles.None,
                out var result);
            return success ? result : null;
        }
        set
        {
            // Assigning null is ignored and leaves the current text in place.
            if (value != null)
            {
                Date = value.Value.ToString("dd.MM.yyyy");
            }
        }
    }

    public DateTime? MaxDate { get; set; }
    public DateTime? MinDate { get; set; }

    public override bool IsInputComplete
    {
        get
        {
            if (DateValue == null)
            {
                return false;
            }

            if (MaxDate != null)
            {
                if (DateValue > MaxDate.Value)
                {
                    return false;
                }
            }

            if (MinDate != null)
            {
                if (DateValue < MinDate.Value)
                {
                    return false;
                }
            }

            return true;
        }
    }

    public override bool HasValue => DateValue != null;
}
