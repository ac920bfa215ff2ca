/*
 * Text helpers for phone numbers and input labels.
 */
using Utilities.ExtensionHelpers;

namespace Galdelin.Kiosk.App.BlazorApp.Helpers;

public static class StringHelper
{
    public static string? GetOperatorCode( this string phone ) => phone is null ? null : phone.GetUaMobileOperatorCode();
    /// <summary>
    /// Trims trailing whitespace, then adds the suffix unless it is already there, e.g. "Name "
    /// becomes "Name:" and "Name:" stays; blank text or suffix comes back unchanged.
    /// </summary>
    public static string? MakeInputLable( this string? text, string? suffix = ":" ) => text is null ? null : text.TrimEnd().AttachSuffix( suffix );

    public static string? AttachSuffix( this string? text, string? suffix ) {
        if ( string.IsNullOrWhiteSpace( text ) ||
             string.IsNullOrWhiteSpace( suffix ) ) return text;
        return text.EndsWith( suffix ) ? text : text + suffix;
    }
}
