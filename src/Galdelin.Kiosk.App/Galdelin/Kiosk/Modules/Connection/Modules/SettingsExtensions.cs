/*
 * Reads and writes values in a two-level settings map addressed by "section.key" names: the outer
 * dictionary holds sections, and each section maps property keys to boxed values. Both methods
 * reject any name that doesn't split into exactly two parts.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Galdelin.Kiosk.Modules.Connection.Modules
{
    public static class SettingsExtensions
    {
        public static T Get<T>(this IDictionary<string, IDictionary<string, object>> settings, string key)
        {
            // Empty parts are dropped, so "net..apn" gives two parts and is accepted, while ".apn"
            // gives one and "a.b.c" gives three, and both are rejected.
            var keyParts = key.Split(".", StringSplitOptions.RemoveEmptyEntries).ToArray();
            if (keyParts.Length != 2)
                return default;

            var section = keyParts[0];
            var propertyKey = keyParts[1];

            if (settings.TryGetValue(section, out var sectionSettings))
            {
                if (sectionSettings.TryGetValue(propertyKey, out var value))
                {
                    // An unboxing cast, which throws InvalidCastException when the stored type
                    // differs from T.
                    return (T)value;
                }
            }

            return default;
        }

        public static bool Set<T>(this IDictionary<string, IDictionary<string, object>> settings, string key,
            T value)
        {
            var keyParts = key.Split(".", StringSplitOptions.RemoveEmptyEntries).ToArray();
            if (keyParts.Length != 2)
                return false;

            var section = keyParts[0];
            var propertyKey = keyParts[1];

            // A missing section is never created and yields false, but a missing property key is
            // added.
            if (settings.TryGetValue(section, out var sectionSettings))
            {
                sectionSettings[propertyKey] = value;
                return true;
            }

            return false;
        }
    }
}
