/*
 * The fields where the client picks one item: from a list the server fills as the client types
 * (ListProperty) or from a fixed list (SelectProperty). The chosen item's key is the value; its
 * text is what the client sees.
 */
using System.Collections.Generic;
using Garvifen.BusinessObjects.Enums;

namespace Garvifen.BusinessObjects.GenericPageProperties.Properties;

public class ListProperty : Property
{
    public string ListKey { get; set; }
    public string ListValue { get; set; }
    public string HeaderDescription { get; set; }
    public string DisplayPattern { get; set; }
    public string CompleteMask { get; set; }
    public string ProcessMask { get; set; }
    public string FullMask { get; set; }
    public bool AutoShift { get; set; }
    public bool CapsLocked { get; set; }
    public KeyboardType KeyboardType { get; set; }

    public override string SerializeValue() => ListKey;

    public override void DeserializeValue(string val) => ListKey = val;

    public override string GetDisplayValue() => ListValue;
}

public class SelectProperty : Property
{
    public string ListKey { get; set; }
    public string ListValue { get; set; }
    public string HeaderDescription { get; set; }
    public List<LiveValue> ItemsList { get; set; }

    public override string SerializeValue() => ListKey;

    public override void DeserializeValue(string val) => ListKey = val;

    public override string GetDisplayValue() => ListValue;
}
