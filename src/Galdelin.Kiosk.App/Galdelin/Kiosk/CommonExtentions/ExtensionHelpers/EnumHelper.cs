/*
 * Maps an integer to the defined enum member with that value, or to null when none is defined, and
 * a member's name to the member.
 */
using System;
#nullable enable

namespace Galdelin.Kiosk.CommonExtentions.ExtensionHelpers
{
    public static class EnumHelper
    {
        public static TEnum? GetEnumById<TEnum>(this int id) where TEnum : struct, Enum   =>
        Enum.IsDefined(typeof(TEnum), id)
            ? (TEnum)(object)id
            : null;

        public static bool TryParseEnum<TEnum>(string name, out TEnum value) where TEnum : struct, Enum =>
            Enum.TryParse(name, out value);
    }
}
