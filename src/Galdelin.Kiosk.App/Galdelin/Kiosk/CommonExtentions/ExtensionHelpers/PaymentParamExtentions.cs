/*
 * Reads typed values from payment parameter lists, either a top-level item or a child of one,
 * matching names case-insensitively and taking the first match. ExtractRawValue picks the string
 * or number field by the requested type, and TryCast converts that raw value to T or falls back to
 * the caller's default when conversion fails; an absent item also yields the default.
 */
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Galdelin.Kiosk.CommonExtentions.ExtensionHelpers
{
    public static class PaymentParamExtentions
    {
        /// <summary>
        /// Повертає значення верхнього рівня за ім’ям. Тип визначається типом T.
        /// </summary>
        public static T GetValue<T>(this IEnumerable<IClienveldeNixParam> serviceParams, string propertyName, T defaultValue = default)
        {
            var param = serviceParams?.FirstOrDefault(p => string.Equals(p.Name, propertyName, StringComparison.OrdinalIgnoreCase));
            if (param == null)
                return defaultValue;

            object raw = PaymentParamCastHelper.ExtractRawValue(param, typeof(T));
            return PaymentParamCastHelper.TryCast(raw, defaultValue);
        }

        /// <summary>
        /// Повертає значення дочірнього елемента з ім’ям childName у межах parentName. Строго типізовано.
        /// </summary>
        public static T GetChildValue<T>(this IEnumerable<IClienveldeNixParam> serviceParams, string parentName, string childName, T defaultValue = default)
        {
            var parent = serviceParams?.FirstOrDefault(p => string.Equals(p.Name, parentName, StringComparison.OrdinalIgnoreCase));
            // A missing parent and a parent without child items both return the default.
            if (parent?.ChildItems == null)
                return defaultValue;

            var child = parent.ChildItems.FirstOrDefault(c => string.Equals(c.Name, childName, StringComparison.OrdinalIgnoreCase));
            if (child == null)
                return defaultValue;

            object raw = PaymentParamCastHelper.ExtractRawValue(child, typeof(T));
            return PaymentParamCastHelper.TryCast(raw, defaultValue);
        }
    }

    internal static class PaymentParamCastHelper
    {
        /// <summary>
        /// Визначає, звідки витягувати значення з IClienveldeNixParam в залежності від типу.
        /// </summary>
        public static object ExtractRawValue(this IClienveldeNixParam param, Type targetType)
        {
            int one = 1;

            if (targetType == typeof(string))
                return param.StringValue;

            if (targetType == typeof(decimal) || targetType == typeof(decimal?))
                return param.NumberValue;

            if (targetType == typeof(long) || targetType == typeof(long?)
                || targetType == typeof(double) || targetType == typeof(double?)
                || targetType == typeof(float) || targetType == typeof(float?))
                return param.NumberValue is { } number
                    ? Convert.ChangeType(number, Nullable.GetUnderlyingType(targetType) ?? targetType)
                    : param.StringValue;

            // Convert.ToInt32 rounds a decimal to the nearest integer with ties to even, so 2.5
            // gives 2 and 3.5 gives 4.
            if (targetType == typeof(int) || targetType == typeof(int?))
                return param.NumberValue is null ? null : (int?)Convert.ToInt32(param.NumberValue.Value);

            if (targetType == typeof(bool) || targetType == typeof(bool?))
            {
                // A 1 or 0 in either field decides first; otherwise bool.TryParse accepts true or
                // false in any letter case, and anything else gives null.
                if (param.StringValue == "1" || param.NumberValue == one) return true;
                if (param.StringValue == "0" || param.NumberValue == 0) return false;
                if (bool.TryParse(param.StringValue, out var b)) return b;
                return null;
            }

            if (targetType == typeof(DateTime) || targetType == typeof(DateTime?))
            {
                // Parsing uses the current culture's date formats.
                if (DateTime.TryParse(param.StringValue, out var dt))
                    return dt;
                return null;
            }

            return param.StringValue;
        }

        /// <summary>
        /// Безпечно приводить будь-яке значення до T. Якщо не вдається — повертає fallback.
        /// </summary>
        public static T TryCast<T>(this object rawValue, T fallback)
        {
            // A boxed int matches both int and int?, so the number paths return without
            // conversion.
            if (rawValue is T cast)
                return cast;

            try
            {
                // Convert.ChangeType handles the remaining cases, such as string to double; a null
                // raw value for a value type, or a nullable target type, throws here and lands in
                // the fallback.
                return (T)Convert.ChangeType(rawValue, typeof(T));
            }
            catch
            {
                return fallback;
            }
        }
    }
}
