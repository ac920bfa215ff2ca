/*
 * The fields made of several parts: a meter reading, a set of meters, a period of two dates and a
 * list of orders. Their value is stored as JSON of the parts.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Garvifen.BusinessObjects.GenericPageProperties.Properties;

public class CounterProperty : Property
{
    public string Number { get; set; }
    public decimal? CurrentValue { get; set; }
    public decimal? PreviousValue { get; set; }

    /// <summary>
    /// Only the three parts are written, so the base members such as Key never enter the stored
    /// value.
    /// </summary>
    public override string SerializeValue() => JsonConvert.SerializeObject(new { Number, PreviousValue, CurrentValue });

    public override void DeserializeValue(string val)
    {
        // An empty or null text leaves counter null, which clears all three parts.
        var counter = string.IsNullOrEmpty(val) ? null : JsonConvert.DeserializeObject<CounterProperty>(val);
        Number = counter?.Number;
        PreviousValue = counter?.PreviousValue;
        CurrentValue = counter?.CurrentValue;
    }
}

public class CountersProperty : Property
{
    public List<CounterProperty> Counters { get; set; }

    /// <summary>
    /// A null Counters list is written as the JSON text null. Otherwise ConvertAll keeps the
    /// meters' order, with the same three parts for each meter.
    /// </summary>
    public override string SerializeValue() =>
        JsonConvert.SerializeObject(Counters?.ConvertAll(c => new { c.Number, c.PreviousValue, c.CurrentValue }));

    public override void DeserializeValue(string val) =>
        Counters = string.IsNullOrEmpty(val) ? null : JsonConvert.DeserializeObject<List<CounterProperty>>(val);
}

public class PeriodProperty : Property
{
    public DateProperty Begin { get; set; }
    public DateProperty End { get; set; }

    /// <summary>
    /// Both dates are written as dd.MM.yyyy joined by a dash. A missing side adds nothing, so an
    /// empty period gives "-".
    /// </summary>
    public override string SerializeValue() => Begin?.SerializeValue() + "-" + End?.SerializeValue();

    public override void DeserializeValue(string val)
    {
        // Neither date form contains a dash, so the first part is Begin. A null text splits into
        // one empty part, which parses to no date.
        var parts = (val ?? string.Empty).Split('-');
        Begin = new DateProperty();
        End = new DateProperty();
        Begin.DeserializeValue(parts[0]);
        // Without a dash there is no second part, and End's day, month and year stay null.
        End.DeserializeValue(parts.Length > 1 ? parts[1] : null);
    }
}

public class OrdersProperty : Property
{
    public List<OrderProducts> Value { get; set; }
    public bool HideTotalOrdersCount { get; set; }

    public override string SerializeValue() => JsonConvert.SerializeObject(Value);

    public override void DeserializeValue(string val) =>
        Value = string.IsNullOrEmpty(val) ? null : JsonConvert.DeserializeObject<List<OrderProducts>>(val);
}
