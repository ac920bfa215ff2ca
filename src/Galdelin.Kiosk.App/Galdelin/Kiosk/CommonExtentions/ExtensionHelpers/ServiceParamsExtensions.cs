/*
 * Resolves slash-separated paths such as "a/b/c" against a tree of payment parameters and reads
 * the found node as a typed value. The public overloads split the path and hand the segments to
 * the private recursive search, which walks ChildItems one segment per level. Every typed getter
 * first locates the node this way and then converts it with the matching Get or Extract helper. A
 * missing path yields null from the search, and the getters pass that null on to the conversion
 * helpers.
 */
using Galdelin.Kiosk.Common.Interfaces.ClientService;

namespace Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;

public static class ServiceParamsExtensions
{
    /// <summary>
    /// Depth-first search with backtracking. A segment matches an item by its Name, or by an item
    /// named "Name" whose StringValue equals the segment, both compared case-sensitively. If a
    /// matching branch has no hit further down, the loop goes on to the next sibling: for
    /// ["card","id"], a first "card" lacking "id" is skipped and a later "card" is tried.
    /// </summary>
    private static IClienveldeNixParam? FindParamByPath(IEnumerable<IClienveldeNixParam>? items, string[] pathSegments, int index = 0)
    {
        if (items is null || index >= pathSegments.Length)
            return null;

        foreach (var item in items)
        {
            if (item.Name == pathSegments[index] || (item.Name == "Name" && item.StringValue == pathSegments[index]))
            {
                if (index == pathSegments.Length - 1)
                    return item;

                var result = FindParamByPath(item.ChildItems, pathSegments, index + 1);
                if (result is not null)
                    return result;
            }
        }

        return null;
    }

    public static IClienveldeNixParam? FindParamByPath(this IClienveldeNix clienveldeNix, string path)
    {
        return clienveldeNix is null ? null : FindParamByPath(clienveldeNix.Params, path);
    }

    public static IClienveldeNixParam? FindParamByPath(this IEnumerable<IClienveldeNixParam>? items, string path)
    {
        // RemoveEmptyEntries drops doubled, leading and trailing slashes, so "/card//id/" gives
        // ["card","id"]; an empty path gives no segments and the search returns null.
        var pathSegments = path.Split(['/'], StringSplitOptions.RemoveEmptyEntries);
        return FindParamByPath(items, pathSegments);
    }

    public static string? GetStringParamValue(this IClienveldeNix clienveldeNix, string path)
    {
        var param = clienveldeNix.FindParamByPath(path);
        return param.GetString();
    }

    public static string? GetStringParamValue(this IEnumerable<IClienveldeNixParam> items, string path)
    {
        var param = items.FindParamByPath(path);
        return param.GetString();
    }


    public static bool? GetBoolParamValue(this IClienveldeNix clienveldeNix, string path)
    {
        var param = clienveldeNix.FindParamByPath(path);
        return param.GetBool();
    }

    public static decimal? GetDecimalParamValue(this IClienveldeNix clienveldeNix, string path)
    {
        var param = clienveldeNix.FindParamByPath(path);
        return param.GetDecimal();
    }

    public static int? GetIntParamValue(this IClienveldeNix clienveldeNix, string path)
    {
        var param = clienveldeNix.FindParamByPath(path);
        return param.GetInt();
    }

    public static DateTime? GetDateTimeParamValue(this IClienveldeNix clienveldeNix, string path)
    {
        var param = clienveldeNix.FindParamByPath(path);
        return param.GetDateTime();
    }

    public static TEnum GetEnumParamValue<TEnum>(this IClienveldeNix clienveldeNix, string path, TEnum defaultValue = default)
        where TEnum : struct, Enum
    {
        var param = clienveldeNix.FindParamByPath(path);
        return param.GetEnum(defaultValue);
    }

    /// <summary>
    /// The default is returned only when no parameter is found; otherwise the raw value extracted
    /// for typeof(T) goes through TryCast with the same default.
    /// </summary>
    public static T? GetParamValue<T>(this IClienveldeNix clienveldeNix, string path, T? defaultValue = default)
    {
        var param = clienveldeNix.FindParamByPath(path);
        if (param is null)
            return defaultValue;

        var value = param.ExtractRawValue(typeof(T));
        return value.TryCast(defaultValue);
    }

}
