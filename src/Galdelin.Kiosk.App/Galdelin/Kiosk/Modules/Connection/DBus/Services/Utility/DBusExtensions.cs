/*
 * Small helpers over Tmds.DBus values: whether an object path points at an object (NetworkManager
 * and ModemManager use "/" for "none"), and reading one value out of a PropertiesChanged signal.
 */
using Tmds.DBus;

namespace Galdelin.Kiosk.Modules.Connection.DBus.Services.Utility
{
    public static class DBusExtensions
    {
        public static bool IsRoot(this ObjectPath path) => path == ObjectPath.Root || string.IsNullOrEmpty(path.ToString());

        /// <summary>True for a path that names an object, false for "/" or an empty path.</summary>
        public static bool Exists(this ObjectPath path) => !path.IsRoot();

        /// <summary>
        /// The changed value of the named property, or null when the signal does not carry it.
        /// </summary>
        public static T? GetStruct<T>(this PropertyChanges changes, string name) where T : struct
        {
            foreach (var change in changes.Changed)
            {
                if (change.Key == name && change.Value is T value)
                    return value;
            }

            return null;
        }
    }
}
