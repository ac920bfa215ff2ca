/*
 * Turns strings and objects into numbers, dates, flags and bytes in three styles: parsers that
 * throw, parsers that return null, and safe parsers that return a default. Culture is en-US with a
 * space as the group separator and a dot as the decimal separator. ParseDecimal and the string
 * decimal helpers use it; the other methods use the current or invariant culture as written.
 * EnumerableExtensions holds null-tolerant collection and string helpers, and the converters reach
 * it through SafeString.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Text;
using Garvifen.BusinessObjects;

namespace Utilities.ExtensionHelpers;

public static class ConverterHelper
{
    /// <summary>
    /// Example: with NumberStyles.Number, "1 234.50" parses as 1234.50 under this culture.
    /// </summary>
    public static readonly CultureInfo Culture = new CultureInfo("en-US")
    {
        NumberFormat =
        {
            NumberGroupSeparator = " ",
            NumberDecimalSeparator = ".",
            CurrencyGroupSeparator = " ",
            CurrencyDecimalSeparator = "."
        }
    };
    public static int ToInt(this string value) => int.Parse(value);
    public static int ToInt(this string input,int defaultValue)
    {
        int result;
        return(int.TryParse(input, out result)) ?  result : defaultValue; 
    }

    public static decimal ParseDecimal(this string input)
    {
        // Commas become dots before parsing, so "12,5" gives 12.5. A comma used as a thousands
        // mark, as in "1,234.5", becomes "1.234.5" and throws. Null input becomes empty and throws
        // a FormatException.
        input = (input ?? string.Empty).Replace(',', '.');
        return decimal.Parse(input, Culture);
    }  

    public static int ToInt(this object value) => Convert.ToInt32(value);
    public static bool ToBoolean(this object? value) => Convert.ToBoolean(value);

    /// <summary>
    /// Goes through the string overload of ToNullableDecimal, which uses Culture, so null or
    /// unparsable values give 0.
    /// </summary>
    public static decimal SafeDecimal(this object? value) => value.SafeString().ToNullableDecimal() ?? 0;

    /// <summary>
    /// Uses the invariant culture with NumberStyles.Any, so "1,234.5" gives 1234.5. The string
    /// overload of ToNullableDecimal uses Culture instead. A decimal is returned unchanged.
    /// </summary>
    public static decimal? ToNullabeDecimal(this object value)
    {
        if (value is decimal decimalValue) return decimalValue;
        return decimal.TryParse(value.SafeString(), 
            System.Globalization.NumberStyles.Any, 
            CultureInfo.InvariantCulture, 
            out var result) ? result : null;
    }
    /// <summary>
    /// Returns null when the variable or its Value is null; otherwise parses Value with the object
    /// overload.
    /// </summary>
    public static decimal? ToNullabeDecimal(this Variable? variable)
    {
        var value = variable?.Value;
        return value == null ? null: value.ToNullabeDecimal();
    }

    /// <summary>
    /// These use the current culture and default number styles. Out-of-range text such as "256" for
    /// a byte gives null.
    /// </summary>
    public static byte? ToNullableByte(this object? value) => byte.TryParse(value.SafeString(), out byte result) ? result : null;
    public static int? ToNullableInt(this object? value) => int.TryParse(value.SafeString(), out int result) ? result : null;
    public static long? ToNullableLong(this object? value) => long.TryParse(value.SafeString(), out long result) ? result : null;

    /// <summary>
    /// Tries three routes in turn. First, a string is parsed with the invariant culture. Next, an
    /// IConvertible value goes through Convert.ToDecimal, with any failure swallowed. Last, the
    /// invariant text of an IFormattable is parsed. Returns null if HasValue is false or every
    /// route fails.
    /// </summary>
    public static decimal? ToNullableDecimal(this Variable value)
    {
        if (!value.HasValue) return null;
        if (value.Value is string s 
            && decimal.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out var decS)) 
            return decS;
        try
        {
            if (value.Value is IConvertible)
                return Convert.ToDecimal(value.Value, CultureInfo.InvariantCulture);
        }
        catch { /* ignored */ }
        if (value.Value is IFormattable fmt
            && decimal.TryParse(fmt.ToString(null, CultureInfo.InvariantCulture), NumberStyles.Any, CultureInfo.InvariantCulture, out var decF))
            return decF;
        return null;
    }
    /// <summary>
    /// The cast truncates toward zero, so 2.9 gives 2 and -2.9 gives -2. Null becomes 0, and values
    /// outside the int range throw OverflowException.
    /// </summary>
    public static int ToInt(this decimal? value) => (int)(value ?? 0);
    public static int ToInt(this decimal value) => (int)value;

    public static double ToDouble(this string value) => Convert.ToDouble(value);
    public static double ToDouble(this string input, double defaultValue) => double.TryParse(input, out double result) ? result : defaultValue;

    public static double? ToNullableDouble(this string input) => double.TryParse(input, out double result) ? result : null;

    /// <summary>
    /// Without a format, DateTime.Parse uses the current culture. With a format, the text must
    /// match it exactly under the invariant culture.
    /// </summary>
    public static DateTime ToDateTime(this string input, string? dateTimeFormat = null)
    {
        return !string.IsNullOrEmpty(dateTimeFormat) ?
            DateTime.ParseExact(input, dateTimeFormat, CultureInfo.InvariantCulture):
            DateTime.Parse(input);
    }

    public static byte[] ToByteArray(this string input, Encoding? encoding = null)
    {
        var _encoding = encoding ?? Encoding.UTF8;
        return _encoding.GetBytes(input);
    }

    /// <summary>
    /// Parses with NumberStyles.Number and Culture. "1 234.5" parses, but "1,234.5" does not,
    /// because a comma is neither separator here.
    /// </summary>
    public static decimal? ToNullableDecimal(this string value)
    {
        decimal result;
        return decimal.TryParse(value, System.Globalization.NumberStyles.Number, Culture, out result) ? result : null;
    }

    /// <summary>
    /// When TryParse fails it leaves result at 0, and that 0 is returned.
    /// </summary>
    public static decimal SafeDecimal(this string value)
    {
        decimal result;
        _ = decimal.TryParse(value, System.Globalization.NumberStyles.Number, Culture, out result);
        return result;
    }
    /// <summary>
    /// Any exception from parsing, including one for null input, gives null.
    /// </summary>
    public static DateTime? ToNullableDateTime(this string input, string? dateTimeFormat = null)
    {
        try
        {
            return !string.IsNullOrEmpty(dateTimeFormat) ? 
                DateTime.ParseExact(input, dateTimeFormat, CultureInfo.InvariantCulture):
                DateTime.Parse(input);
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// Numeric text maps to false for 0 and true otherwise, so "2" is true. Other text must be
    /// "true" or "false" in any letter case, or Convert.ToBoolean throws FormatException.
    /// </summary>
    public static bool ToBoolean(this string input)
    {
        if (string.IsNullOrEmpty(input)) return false;

        if(int.TryParse(input, out int intValue))
            return intValue != 0;

        return Convert.ToBoolean(input);
    }

    /// <summary>
    /// Values above int.MaxValue, such as 3000000000, return fallback instead of wrapping to a
    /// negative number.
    /// </summary>
    public static int SafeToInt(this uint value, int fallback = int.MaxValue)
    {
        return value > (uint)int.MaxValue ? fallback : (int)value;
    }

}

public static class EnumerableExtensions
{
    public static bool IsEmpty<T>(this IEnumerable<T>? collection)
    {
        return collection == null || !collection.Any();
    }

    public static int SafeCount<T>(this IEnumerable<T>? collection)
    {
        if (collection == null)
            return 0;

        // Reads Count from the non-generic ICollection when the collection has one, avoiding
        // enumeration; otherwise Count() enumerates.
        if (collection is ICollection col)
            return col.Count;

        return collection.Count();
    }


    public static void AddRange<T>(this IList<T> list, IEnumerable<T>? data)
    {
        if(data == null) return;
        if(list == null) return;

        foreach (var item in data)
        {
            list.Add(item);
        }
    }

    /// <summary>
    /// The converters above use this to turn any object into parseable text; null stays null.
    /// </summary>
    public static string? SafeString<T>(this T obj) => obj?.ToString();

    public static string SafeSubstring(this string? input, int index)
    {
        return input == null || input.Length <= index ? string.Empty : input.Substring(index);
    }

    /// <summary>
    /// When index + length runs past the end, the rest of the string is returned, so
    /// "abcdef".SafeSubstring(4, 10) gives "ef". A negative index throws.
    /// </summary>
    public static string SafeSubstring(this string? input, int index, int length)
    {
        if (input == null || input.Length <= index)
            return string.Empty;
        return input.Length <= index + length ?
            input.Substring(index) :
            input.Substring(index, length);
    }

    public static bool ContainsIgnoreCase(this string source, string toCheck)
    {
        if (source == null)
            return false;
        return source.IndexOf(toCheck, StringComparison.InvariantCultureIgnoreCase) >= 0;
    }

    public static void ParallelForEach<T>(this IEnumerable<T> list, Action<T> action)
    {
        System.Threading.Tasks.Parallel.ForEach(list, action);
    }

    public static int RemoveWhere<T>(this ICollection<T> collection, Func<T, bool> func)
    {
        if (collection != null && func != null)
        {
            // Matches are copied to an array first, because removing items while enumerating the
            // collection would throw.
            var removeCandidates = collection.Where(func).ToArray();

            foreach (var item in removeCandidates)
            {
                collection.Remove(item);
            }
            return removeCandidates.Length;
        }
        return 0;
    }
    public static int RemoveWhere<T>(this ICollection<T> collection, Func<T, int, bool> func)
    {
        if (collection != null && func != null)
        {
            var removeCandidates = collection.Where(func).ToArray();

            foreach (var item in removeCandidates)
            {
                collection.Remove(item);
            }
            return removeCandidates.Length;
        }
        return 0;
    }

    public static string? AggregatedStringWithSeparator<T>(this IEnumerable<T>? list, string separator)
    {
        if (list == null)
            return null;

        // Null items still add a separator. The trailing separator is then trimmed, so [1, null,
        // 2] with "," gives "1,,2", and an empty list gives an empty string.
        string aggregatedString = list.Aggregate(string.Empty,
            (current, item) => current + (item != null ? item + separator : separator));
        if (aggregatedString.Length >= separator.Length)
            aggregatedString = aggregatedString.Remove(aggregatedString.Length - separator.Length,
                separator.Length);
        return aggregatedString;
    }

    public static TV? SafeValue<T, TV>(this IDictionary<T, TV>? dict, T key)
    {
        return dict != null && dict.TryGetValue(key, out var value) ? value : default;
    }

    public static Queue<T> ToQueue<T>(this IEnumerable<T> src)
    {
        var queue = new Queue<T>();
        foreach (var item in src)
        {
            queue.Enqueue(item);
        }
        return queue;
    }

    public static IEnumerable<T> CreateNewBasedOn<T>(this IEnumerable<T> first, params IEnumerable<T>[] collections)
    {
        var newList = new List<T>();
        newList.AddRange(first);

        foreach (var collection in collections)
        {
            newList.AddRange(collection);
        }

        return newList;
    }

    public static void Foreach<T>(this IEnumerable<T> collection, Action<T> action)
    {
        foreach (var item in collection)
        {
            action.Invoke(item);
        }
    }

    public static void Foreach<T>(this IEnumerable<T> source, Func<T, bool> predicate, Action<T> action)
    {
        if (source == null) throw new ArgumentNullException(nameof(source));
        if (predicate == null) throw new ArgumentNullException(nameof(predicate));
        if (action == null) throw new ArgumentNullException(nameof(action));

        foreach (var item in source)
        {
            if (predicate(item))
                action(item);
        }
    }

    /// <summary>
    /// Copies the sequence to an array before handing it, with the start item, to CircleEnumerable.
    /// </summary>
    public static IEnumerable<T> Circle<T>(this IEnumerable<T> enumerable, T startItem = default)
    {
        return new Utilities.DataStructures.CircleEnumerable<T>(enumerable.ToArray(), startItem);
    }
}
