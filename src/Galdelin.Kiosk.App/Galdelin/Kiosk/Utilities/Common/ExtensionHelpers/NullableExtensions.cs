/*
 * Turns a nullable value that holds its type's default (0 for an id) into null.
 */
namespace Galdelin.Kiosk.Utilities.Common.ExtensionHelpers;

public static class NullableExtensions
{
    public static T? ForceNullIfDefault<T>(this T? value) where T : struct
        => value.HasValue && value.Value.Equals(default(T)) ? null : value;
}
