/*
 * One value read from an older settings file during migration, looked up by name and section. In
 * the current layout (two arguments) it is an element: its local name, its text, and the name of
 * the element it sits in. In the old Configuration layout (one argument) each direct child of the
 * root carries Name, Section and Value as attributes, read through GetAttributeValue.
 */
using System.Xml.Linq;

namespace SettingsConfig
{
    public sealed partial class SettingsManager
    {
        private sealed class SettingsMigrateDataItem
        {
            public SettingsMigrateDataItem(XElement element, string section)
            {
                Name = element.Name.LocalName;
                Value = element.Value;
                Section = section;
            }

            public SettingsMigrateDataItem(XElement element)
            {
                Name = GetAttributeValue(element.Attribute("Name"));
                Section = GetAttributeValue(element.Attribute("Section"));
                Value = GetAttributeValue(element.Attribute("Value"));
            }

            public string Name { get; }
            public string Value { get; }
            public string Section { get; }

            public override string ToString() => $"{Section}.{Name} = {Value}";
        }
    }
}
