/*
 * Holds the symbols one key produces: a plain Value, a ShiftedValue defaulting to Value, and an
 * optional AlternateValue; each chained constructor adds one.
 */
namespace Galdelin.Kiosk.App.BlazorApp.Components.Keyboards.TextKeyboards;

public class KeyData
{
    private string _shiftedValue;

    public KeyData()
    {
    }

    public KeyData(string value)
    {
        Value = value;
    }

    public KeyData(string value, string shiftedValue)
        : this(value)
    {
        ShiftedValue = shiftedValue;
    }

    public KeyData(string value, string shiftedValue, string alternateValue)
        : this(value, shiftedValue)
    {
        AlternateValue = alternateValue;
    }

    public string Value { get; set; }

    public string ShiftedValue
    {
        // A null or empty stored value returns Value, so new("1") yields "1" shifted.
        get => string.IsNullOrEmpty(_shiftedValue) ? Value : _shiftedValue;
        set => _shiftedValue = value;
    }

    public string AlternateValue { get; set; }
}
