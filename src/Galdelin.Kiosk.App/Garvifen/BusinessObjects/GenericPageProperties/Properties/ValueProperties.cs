/*
 * The fields with a typed value: a sum with its limits, a yes/no answer, a date (kept as day, month
 * and year; MinDate and MaxDate bound it), a birth date and a QR code shown to the client. Numbers
 * are stored with the invariant culture and dates as dd.MM.yyyy, the form the kiosk's date inputs
 * use.
 */
using System;
using System.Globalization;

namespace Garvifen.BusinessObjects.GenericPageProperties.Properties;

public class SumProperty : Property
{
    public decimal? Value { get; set; }
    public decimal? MaxSum { get; set; }
    public decimal? MinSum { get; set; }

    public override string SerializeValue() => Value?.ToString(CultureInfo.InvariantCulture);

    public override void DeserializeValue(string val) =>
        Value = decimal.TryParse(val, NumberStyles.Number, CultureInfo.InvariantCulture, out var sum) ? sum : null;
}

public class LogicalProperty : Property
{
    public bool? Value { get; set; }

    public override string SerializeValue() => Value?.ToString();

    public override void DeserializeValue(string val) => Value = bool.TryParse(val, out var value) ? value : null;
}

public class DateProperty : Property
{
    public int? Day { get; set; }
    public int? Month { get; set; }
    public int? Year { get; set; }
    public DateTime? MinDate { get; set; }
    public DateTime? MaxDate { get; set; }

    public override string SerializeValue() =>
        Year.HasValue && Month.HasValue && Day.HasValue
            ? new DateTime(Year.Value, Month.Value, Day.Value).ToString("dd.MM.yyyy", CultureInfo.InvariantCulture)
            : null;

    public override void DeserializeValue(string val)
    {
        bool parsed = DateTime.TryParseExact(val, "dd.MM.yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date);
        Day = parsed ? date.Day : null;
        Month = parsed ? date.Month : null;
        Year = parsed ? date.Year : null;
    }
}

public class BirthDateProperty : DateProperty
{
}

public class QrProperty : Property
{
    public string Value { get; set; }
    public int? Height { get; set; }
    public int? Width { get; set; }
    public int? LogoMultimediaId { get; set; }
    public string LogoText { get; set; }
    public int? QrValidityPeriod { get; set; }
    public string InfoMessage { get; set; }
    public bool? IsErrorInfoMessage { get; set; }
    public bool? CloseDialogWindowClose { get; set; }
    public bool? GoToMainMenuAfterClose { get; set; }
    public bool? IsTwoStepQr { get; set; }

    public override string SerializeValue() => Value;

    public override void DeserializeValue(string val) => Value = val;
}
