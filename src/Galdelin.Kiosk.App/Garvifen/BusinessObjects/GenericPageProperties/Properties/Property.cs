/*
 * One field of a generic page as the server describes it and the kiosk sends it back: its key,
 * texts and flags, and a value that each kind of field keeps in its own shape. SerializeValue gives
 * the text the kiosk stores as the payment variable named by Key; DeserializeValue reads that text
 * back. The display and plain values default to the serialized text. The server names each field's
 * kind by its class's name in the member Type, e.g. {"Type":"SelectProperty","Key":"tariff",...}.
 */
using JsonSubTypes;
using Newtonsoft.Json;

namespace Garvifen.BusinessObjects.GenericPageProperties.Properties;

[JsonConverter(typeof(JsonSubtypes), "Type")]
public abstract class Property
{
    public string Key { get; set; }
    public string DisplayValue { get; set; }
    public string DetailedDescription { get; set; }
    public bool IsRequired { get; set; }
    public bool IsAutoProcced { get; set; } = true;
    public bool IsReadonly { get; set; }

    public abstract string SerializeValue();

    public abstract void DeserializeValue(string val);

    public virtual string GetDisplayValue() => SerializeValue();

    public virtual string GetValue() => SerializeValue();
}
