/*
 * Lists the D-Bus interfaces that an object exports, read from its introspection XML, so that
 * proxies are made only for interfaces that are there.
 */
using System.Xml.Linq;
using Tmds.DBus;

namespace Galdelin.Kiosk.Modules.Connection.DBus.Introspect
{
    [DBusInterface("org.freedesktop.DBus.Introspectable")]
    public interface IIntrospectable : IDBusObject
    {
        Task<string> IntrospectAsync();
    }

    public static class DBusNodeVisitor
    {
        /// <summary>Interface names of the object at <paramref name="path"/> on the system bus.</summary>
        public static Task<HashSet<string>> GetAsync(string service, ObjectPath path) =>
            GetAsync(Tmds.DBus.Connection.System, service, path);

        public static async Task<HashSet<string>> GetAsync(Tmds.DBus.Connection connection, string service, ObjectPath path)
        {
            var xml = await connection.CreateProxy<IIntrospectable>(service, path).IntrospectAsync();
            return XDocument.Parse(xml).Root!
                .Elements("interface")
                .Select(o => (string)o.Attribute("name"))
                .Where(o => !string.IsNullOrEmpty(o))
                .ToHashSet();
        }
    }
}
