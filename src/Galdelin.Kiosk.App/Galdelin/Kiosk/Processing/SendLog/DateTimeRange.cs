/*
 * Holds an inclusive From–To interval whose setters reject any value that would put From after To,
 * throwing InvalidOperationException.
 */
using System;

namespace Galdelin.Kiosk.Processing.SendLog;

public class DateTimeRange
{
    public DateTimeRange()
    {
        To = DateTime.MaxValue;
        From = DateTime.MinValue;
    }

    /// <summary>
    /// this() first widens the range to MinValue–MaxValue, so the From setter always passes and
    /// only the To check can fail, for example when from is later than to.
    /// </summary>
    public DateTimeRange(DateTime from, DateTime to)
        : this()
    {
        From = from;
        To = to;
    }

    private DateTime _from;
    public DateTime From
    {
        get => _from;
        set
        {
            if (ValidateRange(value, To))
                _from = value;
            else throw new InvalidOperationException("Дата начала не может быть больше даты конца");
        }
    }

    private DateTime _to;
    public DateTime To
    {
        get => _to;
        set
        {
            if (ValidateRange(From, value))
                _to = value;
            else throw new InvalidOperationException("Дата начала не может быть больше даты конца");
        }
    }

    /// <summary>
    /// Both ends count as inside the range.
    /// </summary>
    public bool InRange(DateTime dateTime) => dateTime >= From && dateTime <= To;

    public static bool ValidateRange(DateTimeRange range) => range.From <= range.To;

    public static bool ValidateRange(DateTime from, DateTime to) => from <= to;
}
