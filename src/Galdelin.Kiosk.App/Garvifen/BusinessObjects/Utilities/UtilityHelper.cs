/*
 * Converts the string value of a UtilityParameter into a requested type. Int, long and decimal use
 * a fixed number culture with a space as group separator and '.' as decimal point, so they do not
 * depend on the machine's regional settings. Empty values become null or an empty string where the
 * target type allows it and otherwise throw, and every parse failure is rethrown as one exception
 * naming the value, the parameter and the type.
 */
using System;
using System.Globalization;

namespace Garvifen.BusinessObjects.Utilities
{
    public static class UtilityHelper
    {
        public static readonly CultureInfo NumberCulture;
        /// <summary>
        /// new CultureInfo returns a writable instance, which is why the separators can be changed
        /// here; it is built once per process.
        /// </summary>
        static UtilityHelper()
        {
            NumberCulture = new CultureInfo("en-US");
            NumberCulture.NumberFormat.NumberGroupSeparator = " ";
            NumberCulture.NumberFormat.CurrencyDecimalSeparator = ".";
            NumberCulture.NumberFormat.CurrencyDecimalDigits = 2;
            NumberCulture.NumberFormat.NumberDecimalDigits = 2;
            NumberCulture.NumberFormat.NumberDecimalSeparator = ".";
        }

        public static T Value<T>(this UtilityParameter parameter)
        {
            string parameterValue = parameter == null ? string.Empty : parameter.Value;

            if (String.IsNullOrEmpty(parameterValue))
            {
                Type outType = typeof(T);
                if (Nullable.GetUnderlyingType(outType) != null)
                    return default(T);
                if (outType == typeof(string))
                    return (T)(object)string.Empty;

                throw new Exception("Отсутствует обязательное значение в поле \"" + (parameter == null ? string.Empty : parameter.Name) + "\"");
            }

            // Nullable targets parse as their underlying type, so int? and int share the branches
            // below.
            Type t = typeof(T);
            t = Nullable.GetUnderlyingType(t) ?? t;
            
            try
            {
                if (t == typeof(int))
                    return (T)(object)Int32.Parse(parameterValue, NumberCulture);
                if (t == typeof(long))
                    return (T)(object)Int64.Parse(parameterValue, NumberCulture);
                // Dates must match one of the listed formats exactly and are read with the current
                // culture, because no provider is passed.
                if (t == typeof(DateTime))
                    return (T)(object)DateTime.ParseExact(parameterValue, new[] { "dd.MM.yyyy", "yyyy-MM-dd", "dd.MM.yyyy HH:mm:ss", "dd.MM.yyyy h:mm:ss", "dd.MM.yyyy HH:mm", "dd.MM.yyyy h:mm", "yyyy-MM-ddTHH:mm:ss" }, null, System.Globalization.DateTimeStyles.None);
                // Decimal parsing allows group separators, so '1 234.50' gives 1234.50, while int
                // and long parsing rejects the space and throws.
                if (t == typeof(Decimal))
                    return (T)(object)Decimal.Parse(parameterValue, NumberCulture);
                else
                    return (T)Convert.ChangeType(parameterValue, t);
            }
            catch (Exception)
            {
                // The original exception is dropped and only this message reaches the caller.
                throw new Exception(String.Format("Не удалось преобразовать значение \"{0}\" из параметра \"{1}\" к типу {2}", parameterValue, (parameter == null ? string.Empty : parameter.Name), t));
            }
        }
    }
}
