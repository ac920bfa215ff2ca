/*
 * The fields whose value is plain text: a typed-in value with its masks and keyboard, a read-only
 * info line and a card number read by the card reader. The text is stored as it is.
 */
using Garvifen.BusinessObjects.Enums;

namespace Garvifen.BusinessObjects.GenericPageProperties.Properties;

public class SimpleProperty : Property
{
    public string Value { get; set; }
    public string DisplayPattern { get; set; }
    public string CompleteMask { get; set; }
    public string ProcessMask { get; set; }
    public string FullMask { get; set; }
    public bool AutoShift { get; set; }
    public bool CapsLocked { get; set; }
    public KeyboardType? KeyboardType { get; set; }
    public string PlaceHolderText { get; set; }

    public override string SerializeValue() => Value;

    public override void DeserializeValue(string val) => Value = val;
}

public class InfoProperty : Property
{
    public string Value { get; set; }

    public override string SerializeValue() => Value;

    public override void DeserializeValue(string val) => Value = val;
}

public class CardReaderProperty : Property
{
    public string Value { get; set; }

    public override string SerializeValue() => Value;

    public override void DeserializeValue(string val) => Value = val;
}
