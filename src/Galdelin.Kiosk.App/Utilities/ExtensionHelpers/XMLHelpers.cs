using System;
using System.Globalization;
using System.Xml.Linq;

namespace Utilities.ExtensionHelpers
{
    public static class XMLHelpers
    {
        /// <summary>
        /// Every reader here goes through this null-safe accessor. It returns the element's text
        /// content, which includes the text of its child elements.
        /// </summary>
        public static string ToStringValue(this XElement source)
        {
            if (source == null)
                return string.Empty;

            return source.Value;
        }

        public static string ToStringValue(this XAttribute source)
        {
            if (source == null)
                return string.Empty;

            return source.Value;
        }

        public static int ToIntValue(this XElement source)
        {
            return ToStringValue(source).ToInt();
        }

        public static decimal ToDecimalValue(this XElement source)
        {
            return ToStringValue(source).SafeDecimal();
        }

        public static int? ToNullableIntValue(this XElement source)
        {
            return ToStringValue(source).ToNullableInt();
        }

        public static int ToIntValue(this XElement source, int defaultValue)
        {
            return ToStringValue(source).ToInt(defaultValue);
        }

        public static int ToIntValue(this XAttribute source)
        {
            return ToStringValue(source).ToInt();
        }

        public static int ToIntValue(this XAttribute source, int defaultValue)
        {
            return ToStringValue(source).ToInt(defaultValue);
        }

        /// <summary>
        /// Parses with float.TryParse in the current culture and returns 0 when the element is
        /// missing or its text is not a number.
        /// </summary>
        public static float ToSingle(this XElement source)
        {
            float value;
            if (source != null && float.TryParse(ToStringValue(source), out value))
                return value;

            return 0f;
        }

        /// <summary>
        /// Returns null instead of 0 when the element is missing or its text is not a number, and
        /// parses in the given culture, or the current culture when none is given.
        /// </summary>
        public static float? ToNullableSingleValue(this XElement source, CultureInfo culture = null)
        {
            float value;
            if (source != null && float.TryParse(ToStringValue(source), NumberStyles.Float | NumberStyles.AllowThousands, culture ?? CultureInfo.CurrentCulture, out value))
                return value;

            return null;
        }

        public static double ToDoubleValue(this XElement source)
        {
            return ToStringValue(source).ToDouble();
        }

        public static double ToDoubleValue(this XElement source, double defaultValue)
        {
            return ToStringValue(source).ToDouble(defaultValue);
        }

        public static double? ToNullableDoubleValue(this XElement source)
        {
            return ToStringValue(source).ToNullableDouble();
        }

        public static decimal? ToNullableDecimalValue(this XElement source)
        {
            return ToStringValue(source).ToNullableDecimal();
        }

        public static DateTime ToDateTimeValue(this XElement source, string dateTimeFormat = null)
        {
            return ToStringValue(source).ToDateTime(dateTimeFormat);
        }

        public static byte[] ToByteArray(this XElement source, System.Text.Encoding enc = null)
        {
            return ToStringValue(source).ToByteArray(enc);
        }

        public static DateTime? ToNullableDateTimeValue(this XElement source, string dateTimeFormat = null)
        {
            // A missing element gives null before any parsing happens.
            if (source == null)
                return null;

            return source.Value.ToNullableDateTime(dateTimeFormat);
        }

        public static bool ToBooleanValue(this XElement source)
        {
            // A missing element reads as false, and the attribute overload below does the same.
            if (source == null)
                return false;

            return source.Value.ToBoolean();
        }

        public static bool ToBooleanValue(this XAttribute source)
        {
            if (source == null)
                return false;

            return source.Value.ToBoolean();
        }
    }
}
