/*
 * Stores an address field's value as a raw string, so serialize, deserialize, display and value
 * reads all pass Value through unchanged. The masks, DisplayPattern and the AutoShift and
 * CapsLocked flags are extra settings that these methods do not touch.
 */
namespace Garvifen.BusinessObjects.GenericPageProperties.Properties;

public class AddressProperty: Property
{
    /// <summary>
    /// The round trip is exact: DeserializeValue("x") followed by SerializeValue() gives "x", and
    /// null stays null.
    /// </summary>
    public override string SerializeValue()
    {
        return Value;
    }

    public override string GetDisplayValue()
    {
        return Value;
    }
    public override string GetValue()
    {
        return Value;
    }

    public override void DeserializeValue(string val)
    {
        Value = val;
    }

    public string Value { get; set; }
    public string DisplayPattern { get; set; }
    public string CompleteMask { get; set; }
    public string ProcessMask { get; set; }
    public string FullMask { get; set; }
    public bool AutoShift { get; set; }
    public bool CapsLocked { get; set; }
}
