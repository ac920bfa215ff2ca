/*
 * Small string helpers that Blazor markup uses to build class lists and CSS url values.
 */
using System.Linq;
using Microsoft.AspNetCore.Components;

namespace Galdelin.Kiosk.App.BlazorApp.Helpers;

public static class CssHelper
{
    /// <summary>
    /// Joins the first class with the rest by single spaces, dropping null, empty and whitespace
    /// entries, e.g. "btn".Combine(null, "wide") gives "btn wide".
    /// </summary>
    public static string Combine(this string cssClass, params string[] classes) => string.Join(" ", new[] { cssClass }.Concat(classes).Where(c => !string.IsNullOrWhiteSpace(c)));
    public static string Combine(params string[] classes) => string.Join(" ", classes.Where(c => !string.IsNullOrWhiteSpace(c)));
    /// <summary>
    /// When and IfTrue return className for true and thenClass, null by default, for false; IfFalse
    /// is the reverse.
    /// </summary>
    public static string? When(this bool condition, string className, string? thenClass = null) => !condition ? thenClass : className;
    public static string? IfTrue(this bool condition, string className, string? thenClass = null) => !condition ? thenClass : className;
    public static string? IfFalse(this bool condition, string className, string? thenClass = null) => !condition ? className : thenClass;
    
    /// <summary>
    /// Plain paths are wrapped, e.g. img/a.png becomes url('img/a.png'); values starting with url(
    /// (ignoring case and leading spaces) or containing var( come back untouched, and blank input
    /// gives an empty string.
    /// </summary>
    public static string NormalizeUrl(this string? input) {
        if (string.IsNullOrWhiteSpace(input))
        {
            return string.Empty;
        }
        
        if ( input.TrimStart().StartsWith( "url(", System.StringComparison.OrdinalIgnoreCase ) )
        {
            return input;
        }

        if ( input.Contains("var(") ) {
            return input;
        }
            
        return "url('" + input + "')";
    }
    
    /// <summary>
    /// Gives visibility-hidden when the condition is true and null otherwise; HidenIfFalse does the
    /// same for false.
    /// </summary>
    public static string? HidenIfTrue(this bool condition) => condition.IfTrue("visibility-hidden");
    public static string? HidenIfFalse(this bool condition) => condition.IfFalse("visibility-hidden");
}
