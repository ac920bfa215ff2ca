/*
 * Maps an integer to the defined enum member with that value, or to null when none is defined.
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
    }
}
