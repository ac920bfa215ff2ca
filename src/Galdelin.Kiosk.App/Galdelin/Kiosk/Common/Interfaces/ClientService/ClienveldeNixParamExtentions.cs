/*
 * Null-safe readers that turn a payment parameter's StringValue or NumberValue into typed values;
 * each method returns null, None or a caller default when the parameter is null, instead of
 * throwing.
 */
using System;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Garvifen.BusinessObjects.CommunalProperties;

namespace Galdelin.Kiosk.Common.Interfaces.ClientService
{
    public static class ClienveldeNixParamExtentions
    {
        /// <summary>
        /// Returns true for text "1" or number 1, otherwise whatever bool.TryParse makes of the
        /// text, otherwise null; unlike GetBool, text "0" with no number gives null here, not
        /// false.
        /// </summary>
        public static bool? GetNullBool(this IClienveldeNixParam paramData)
        {
            var trueValueNumber = 1;
            if (paramData == null)
                return null;

            bool? res = null;
            if (paramData.StringValue == "1" || paramData.NumberValue == trueValueNumber)
            {
                res = true;
            }
            else if (bool.TryParse(paramData.StringValue, out bool e))
            {
                res = e;
            }

            return res;
        }

        public static InputIcon GetInputIcon(this IClienveldeNixParam paramData)
        {
            if (paramData == null || paramData.StringValue == null)
                return InputIcon.None;

            // The parse result is ignored; on failure res is left at default(InputIcon), value
            // zero, which need not be None, and numeric text parses even to undefined values.
            Enum.TryParse<InputIcon>(paramData.StringValue, out InputIcon res);
            return res;
        }

        public static string GetString(this IClienveldeNixParam param)
        {
            if (param == null)
                return null;

            return param.StringValue;
        }

        public static decimal? GetDecimal(this IClienveldeNixParam param)
        {
            if (param == null)
                return null;

            return param.NumberValue;
        }

        public static int? GetInt(this IClienveldeNixParam param)
        {
            if (param == null || !param.NumberValue.HasValue)
                return null;

            // Convert.ToInt32 rounds half to even, so 2.5 gives 2 and 3.5 gives 4, and it throws
            // OverflowException beyond the int range.
            return Convert.ToInt32(param.NumberValue.Value);
        }

        public static bool? GetBool(this IClienveldeNixParam param)
        {
            if (param == null)
                return null;

            var trueValueNumber = 1;
            var falseValueNumber = 0;

            // The true test runs first, so text "0" with number 1 still gives true.
            if (param.StringValue == "1" || param.NumberValue == trueValueNumber)
                return true;
            if (param.StringValue == "0" || param.NumberValue == falseValueNumber)
                return false;

            if (bool.TryParse(param.StringValue, out bool value))
                return value;

            return null;
        }

        public static DateTime? GetDateTime(this IClienveldeNixParam param)
        {
            if (param == null)
                return null;

            // Parsing follows the current culture's date format.
            if (DateTime.TryParse(param.StringValue, out DateTime value))
                return value;

            return null;
        }

        public static TEnum GetEnum<TEnum>(this IClienveldeNixParam param, TEnum defaultValue = default(TEnum))
            where TEnum : struct, Enum
        {
            if (param == null || param.StringValue == null)
                return defaultValue;

            // Matching is case-sensitive; unmatched text yields defaultValue, while numeric text
            // is accepted as it is.
            if (Enum.TryParse<TEnum>(param.StringValue, out TEnum value))
                return value;

            return defaultValue;
        }
    }
}
